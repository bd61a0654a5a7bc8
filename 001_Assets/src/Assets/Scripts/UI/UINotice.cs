// The notice badges' kinds, numbered as the server's LOAD_NOTICES and MARK_NOTICES number them.
public class UINotice
{
	public enum NoticeType
	{
		DEFENSE_REPORT = 0,
		INBOX = 1,
		CLAN = 2,
	}
}
