// One call to the game server, waiting in ServerRequestQueue: its kind, service, data and where the reply goes (handler.SendMessage(callback, ...)).
using UnityEngine;
using Sfs2X.Entities.Data;

public class ServerRequest
{
	public enum Type
	{
		EXTENSION,
		PUBLIC_MESSAGE,
	}

	public Type type;
	public string service;
	public ISFSObject requestData;
	public GameObject handler;
	public string dataCallback;
	public string errorCallback;
	public bool isImportant;

	public ServerRequest(Type type, string service, ISFSObject requestData, GameObject handler = null, string dataCallback = null, string errorCallback = null, bool isImportant = false)
	{
		this.type = type;
		this.service = service;
		this.requestData = requestData;
		this.handler = handler;
		this.dataCallback = dataCallback;
		this.errorCallback = errorCallback;
		this.isImportant = isImportant;
	}
}
