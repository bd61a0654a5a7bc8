/*
 * On Awake, initialises LogManager and registers HandleLog as Unity's log callback. Only asserts
 * and exceptions are written, and only when logging is enabled.
 */
using System;
using UnityEngine;

public class GlobalExceptionHandler : MonoBehaviour
{
	void Awake()
	{
		LogManager.Instance.Init();
		
		Application.RegisterLogCallback(new Application.LogCallback(HandleLog));
	}

	private void HandleLog(String message,String stack,LogType type)
	{
		switch (type)
		{
			case LogType.Assert:
			case LogType.Exception:
                // Stored as an Error entry, stamped with server time. Only the stack trace is
                // written, not the message. Newlines become ';' and carriage returns become
                // spaces, so "a\nb" is written as "a;b".
                if (GameConstants.ENABLE_LOG)
    				LogManager.Instance.WriteLog(LogType.Error, SFSConnector.GetCurrentServerTime(), stack.Replace("\n", ";").Replace("\r", " "));
				break;
		}
	}
}
