using System.Text;
using UnityEngine;
using PlayFab.ClientModels;

/// <summary>
/// Logging of cloud-script requests and results.
/// </summary>
public static class ExecuteCloudScriptResultExtensions
{
    public static void Log(this ExecuteCloudScriptRequest request, string tag)
    {
        // The parameter is logged as JSON. No parameter logs an empty string.
        Debug.Log(tag + " Cloud script '" + request.FunctionName + "' request: " + (request.FunctionParameter != null ? PlayFab.Json.PlayFabSimpleJson.SerializeObject(request.FunctionParameter) : string.Empty));
    }

    public static void LogError(this ExecuteCloudScriptResult result, string tag, string msg = "")
    {
        // Without an error object the line still says "no error", so the log is never blank.
        string error = result.Error != null ? result.Error.Error + ": " + result.Error.Message : "no error";
        Debug.LogError(tag + " Cloud script '" + result.FunctionName + "' error " + msg + "\n" + error);
    }

    public static void LogLogs(this ExecuteCloudScriptResult result, string tag)
    {
        Debug.Log(tag + " Cloud script '" + result.FunctionName + "' logs:\n" + result.LogsToString());
    }

    public static void LogResult(this ExecuteCloudScriptResult result, string tag)
    {
        Debug.Log(tag + " Cloud script '" + result.FunctionName + "' result: " + result.FunctionResult);
    }

    public static void LogResultLogs(this ExecuteCloudScriptResult result, string tag)
    {
        // Result first, then the script's own log lines.
        result.LogResult(tag);
        result.LogLogs(tag);
    }

    /// <summary>
    /// One line per log statement: level, message and data.
    /// </summary>
    public static string LogsToString(this ExecuteCloudScriptResult result)
    {
        StringBuilder sb = new StringBuilder();
        // Null logs give an empty string, and data is appended only when present.
        if (result.Logs != null)
        {
            foreach (LogStatement log in result.Logs)
            {
                sb.AppendLine(log.Level + ": " + log.Message + (log.Data != null ? " " + log.Data : string.Empty));
            }
        }
        return sb.ToString();
    }
}
