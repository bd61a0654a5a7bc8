/*
 * Immutable event data for one asset bundle download step: the package name, its own and overall
 * progress, its place in the batch, whether it loaded from cache, its size and any error.
 */
using System;
using UnityEngine;

/// event use to capture progress download while asset bundle is downloaded
public class EventProgressArg : EventArgs
{
	public readonly string PackageName;
	public readonly float OverallProgress;
	public readonly float Progress;
	public readonly int Index;
	public readonly int Total;
	public readonly bool LoadCached;
	public readonly long Size;
	public readonly bool Error;
	public readonly string ErrorMessage;

	/// <summary>
	/// Each argument goes straight into the field of matching position, with no checks or clamping.
	/// </summary>
	public EventProgressArg (string package, float overall, float progress, int index, int total, bool loadcached, long size, bool error, string errormessage)
	{
		this.PackageName = package;
		this.OverallProgress = overall;
		this.Progress = progress;
		this.Index = index;
		this.Total = total;
		this.LoadCached = loadcached;
		this.Size = size;
		this.Error = error;
		this.ErrorMessage = errormessage;
	}
}
