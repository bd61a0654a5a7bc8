/*
 * Pairs a debug command name and optional help text with its handler, which takes a
 * string-to-string dictionary and returns a string. The two-argument constructor leaves the help
 * text null. The fields are readonly, and each getter reads under a lock on the instance.
 */
using System;
using System.Collections.Generic;

public sealed class DebugCommandInfor
{
	private readonly string _Command;
	private readonly string _HelpText;
	private readonly Func<Dictionary<string, string>, string> _Handler;

	public DebugCommandInfor(string command, Func<Dictionary<string,string>,string> handler) : this(command,null,handler){}
	public DebugCommandInfor(string command,string helptext, Func<Dictionary<string,string>,string> handler)
	{
		_Command = command;
		_HelpText = helptext;
		_Handler = handler;
	}

	public string Command
	{
		get
		{
			lock (this)
			{
				return _Command;
			}
		}
	}

	public string HelpText
	{
		get
		{
			lock (this)
			{
				return _HelpText;
			}
		}
	}

	public Func<Dictionary<string, string>, string> Handler
	{
		get
		{
			lock (this)
			{
				return _Handler;
			}
		}
	}
}
