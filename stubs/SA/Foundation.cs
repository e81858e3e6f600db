// Stand-in for Stan's Assets Foundation (SA.Foundation.Templates results), its Texture2D.ToSprite() extension and the
// Stan's Assets namespaces the game only imports.
using UnityEngine;

namespace SA.Foundation.Templates
{
    public class SA_Error
    {
        public string FullMessage { get; private set; }
        public SA_Error(string message) { FullMessage = message; }
        public override string ToString() { return FullMessage; }
    }

    public class SA_Result
    {
        public SA_Error Error { get; private set; }
        public SA_Result() { }
        public SA_Result(SA_Error error) { Error = error; }
        public bool IsSucceeded { get { return Error == null; } }
        public bool IsFailed { get { return Error != null; } }
        public override string ToString() { return IsSucceeded ? "Succeeded" : "Failed: " + Error.FullMessage; }
    }
}

public static class SA_TextureExtensions
{
    public static Sprite ToSprite(this Texture2D texture)
    {
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}

// Import-only namespaces: a namespace of another assembly exists for `using` only if it holds a type.
namespace SA.iOS.StoreKit { internal static class ImportOnly { } }
namespace SA.iOS.AuthenticationServices { internal static class ImportOnly { } }
namespace SA.iOS.Social { internal static class ImportOnly { } }
namespace SA.Android.GMS.Base { internal static class ImportOnly { } }
namespace SA.Android.GMS.Auth.Api.SignIn { internal static class ImportOnly { } }
namespace SA.Android.Template { internal static class ImportOnly { } }
namespace SA.Android.App.View { internal static class ImportOnly { } }
