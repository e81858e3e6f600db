// Stands in for the Unity engine: coroutine yield types (WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation, WWW).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_Name;
        internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;
        internal int m_WaitFrame;
        internal bool m_WaitInEof;
        internal float m_WaitUntil;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Done ? 1f : 0f; } }
    }

    // The request runs on HttpClient (3 s timeout); isDone waits for it, so a coroutine always resumes on the next frame.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
        readonly Task<byte[]> m_Task;
        string m_Error;
        byte[] m_Bytes;
        bool m_Finished;
        Texture2D m_Texture;

        public WWW(string url)
        {
            this.url = url;
            if (!string.IsNullOrEmpty(url) && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string path = new Uri(url).LocalPath;
                if (System.IO.File.Exists(path)) m_Bytes = System.IO.File.ReadAllBytes(path);
                else m_Error = "Cannot read " + path;
                m_Finished = true;
                return;
            }
            if (string.IsNullOrEmpty(url) || !Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                m_Error = "Cannot connect to destination host";
                m_Finished = true;
                return;
            }
            try { m_Task = client.GetByteArrayAsync(url); }
            catch (Exception e) { m_Error = e.Message; m_Finished = true; }
        }

        string url;

        void Finish()
        {
            if (m_Finished) return;
            m_Finished = true;
            try { m_Task.Wait(TimeSpan.FromSeconds(3.5)); }
            catch (Exception) { }
            if (m_Task.Status == TaskStatus.RanToCompletion) m_Bytes = m_Task.Result;
            else m_Error = m_Task.Exception != null ? m_Task.Exception.GetBaseException().Message : "Request timeout";
        }

        /// <summary>
        /// Waits up to 3.5 s and then always returns true; Unity's isDone never blocks and stays
        /// false while the download runs.
        /// </summary>
        public bool isDone { get { Finish(); return true; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { Finish(); return m_Error; } }
        public Texture2D texture
        {
            get
            {
                Finish();
                if (m_Error != null) return null;
                // An 8x8 blank texture named after the URL stands for any successful response;
                // Unity decodes the downloaded image instead.
                if (m_Texture == null) { m_Texture = new Texture2D(8, 8); m_Texture.m_Name = url; }
                return m_Texture;
            }
        }
        public void Dispose() { }
    }
}
