/*
 * One log entry: message, stack trace and Unity log type. ShowStack is not serialised and always
 * starts false.
 */
using System.Xml.Serialization;
using UnityEngine;

public sealed class LogInfor
{
    [XmlIgnore]
    public bool ShowStack = false;
    public string Message = string.Empty;
    public string StackTrace = string.Empty;
    public LogType MessageType = LogType.Log;

    /// <summary>
    /// XmlSerializer needs this public parameterless constructor to rebuild entries.
    /// </summary>
    public LogInfor() : this(string.Empty, string.Empty, LogType.Log) { }
    public LogInfor(string message, string trace, LogType type)
    {
        Message = message;
        StackTrace = trace;
        MessageType = type;
        ShowStack = false;
    }
}
