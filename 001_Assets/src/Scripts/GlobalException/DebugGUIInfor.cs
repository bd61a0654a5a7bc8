/*
 * Pairs a debug GUI name with the action that draws or runs it. Visible, false by default, is the
 * only mutable state and is read and written under a lock on the instance.
 */
using System;

public sealed class DebugGUIInfor
{
	private readonly string _Name;
	private readonly Action _Handler;
	private bool _Visible;

	public DebugGUIInfor(string name,Action handler)
	{
		_Name = name;
		_Handler = handler;
	}

	public string Name
	{
		get
		{
			lock (this)
			{
				return _Name;
			}
		}
	}

	public Action Handler
	{
		get
		{
			lock (this)
			{
				return _Handler;
			}
		}
	}

	public bool Visible
	{
		get
		{
			lock (this)
			{
				return _Visible;
			}
		}
		set
		{
			lock (this)
			{
				_Visible = value;
			}
		}
	}
}
