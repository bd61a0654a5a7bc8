/*
 * Marks a method as a named debug command, with optional help text and a GUI flag. The shorter
 * constructors pass an empty help text and IsGUI false.
 */
using System;

[AttributeUsage(
	AttributeTargets.Method,
	Inherited = true, // Attribute can be inherited by derived classes.
	AllowMultiple = true)] // Multiple attributes of same type allowed.

public sealed class DebugCommandAttribute : Attribute
{
	public DebugCommandAttribute(String name) : this(name, String.Empty, false){}
	public DebugCommandAttribute(String name, bool isgui) : this(name, String.Empty, isgui){}
	public DebugCommandAttribute(String name,String helptext) : this(name, helptext, false){}
	public DebugCommandAttribute(String name,String helptext, bool isgui)
	{
		this.Name = name;
		this.HelpText = helptext;
		this.IsGUI = isgui;
	}

	public String Name { get; set; }
	public String HelpText { get; set; }
	public Boolean IsGUI { get; set; }
}
