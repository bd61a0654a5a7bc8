// The "connecting" popup: a message shown while a request to the server is on its way; closed by whoever waits for the answer.
using UnityEngine;

public class UIConnectingServer : Popup
{
	public UILabel lblContent;

	public override void Init()
	{
		thisTransform = transform;
		lblContent = thisTransform.Find("Content").GetComponent<UILabel>();
	}

	public void SetContent(string content)
	{
		lblContent.text = content;
		OpenNoAnimation();
	}

	public override void ClosePopupByBtnBack()
	{
		// It goes when the answer comes.
	}
}
