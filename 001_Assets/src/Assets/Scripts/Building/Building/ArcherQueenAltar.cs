/// <summary>
/// Archer queen hero altar that sets its sprite scale and offset before base setup, and adds
/// damage, hit point and regeneration bars only when Global.isViewingOther is false.
/// </summary>
public class ArcherQueenAltar : BaseHeroAltar
{
	public override void Awake()
	{
		spriteScale = new UnityEngine.Vector3(1.0f, 1.0f, 1.0f);
		spriteOffset = new UnityEngine.Vector3(1.3f, -0.0f, 23.0f);
		base.Awake();
	}

	public override void SetInfoBarType()
	{
		if (!Global.isViewingOther)
		{
			infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
			infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
			infoBarTypes.Add(UIPopupInfo.BarType.REGEN_TIME);
		}
	}
}
