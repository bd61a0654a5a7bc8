// One action of a chapter: the handler's name, its parameters and the objects it shows or hides, as a chapter view holds them.
using System.Collections.Generic;
using UnityEngine;

public class ActionInfor : MonoBehaviour
{
	// As the view writes them: "key=value; key=value" (a value "@Path/In/View" is that object's ComicPage) and "Path/To/Object=true; Other=false".
	public string Name;
	public string Parameters;
	public string Init;
	public string Exit;
	public string LoseExit;

	private Dictionary<string, object> parameters;

	public Dictionary<string, object> Params
	{
		get
		{
			if (parameters == null)
			{
				parameters = new Dictionary<string, object>();
				foreach (KeyValuePair<string, string> pair in Split(Parameters))
				{
					long number;
					if (pair.Value.StartsWith("@")) parameters[pair.Key] = transform.root.Find(pair.Value.Substring(1)).GetComponent<ComicPage>().Infor();
					else if (long.TryParse(pair.Value, out number)) parameters[pair.Key] = number;
					else parameters[pair.Key] = pair.Value;
				}
			}
			return parameters;
		}
	}

	public Dictionary<string, bool> InitState { get { return States(Init); } }
	public Dictionary<string, bool> ExitState { get { return States(Exit); } }
	public Dictionary<string, bool> LoseExitState { get { return States(LoseExit); } }

	private static Dictionary<string, bool> States(string text)
	{
		if (string.IsNullOrEmpty(text)) return null;

		Dictionary<string, bool> states = new Dictionary<string, bool>();
		foreach (KeyValuePair<string, string> pair in Split(text))
			states[pair.Key] = pair.Value == "true";
		return states;
	}

	private static IEnumerable<KeyValuePair<string, string>> Split(string text)
	{
		if (string.IsNullOrEmpty(text)) yield break;

		foreach (string item in text.Split(';'))
		{
			int equal = item.IndexOf('=');
			if (equal > 0) yield return new KeyValuePair<string, string>(item.Substring(0, equal).Trim(), item.Substring(equal + 1).Trim());
		}
	}
}
