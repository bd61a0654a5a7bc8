using UnityEngine;

public class TrainingUnitItemScript : MonoBehaviour
{
	public bool isGrayScaled;
	public UIButtonMessage itemBtnMessage;
	public UIButtonMessage bntInfo;
	public UIButtonScale btnScale;//scale object while pressing this uibutton
	public Transform matchRequire;
	public Transform notMatchRequire;
	public UILabel trainingPrice;
	public UISprite unitIcon;//uiicon of the unit
	public UISprite priceIcon;//icon of currency to be taken, this sprite is depend on the unitType, dark elixir or elixir
	public UILabel trainingNumLabel;//number (of current unit for library) or number + text timetraining remained(for barrack)
	public StringProcessor barrackLevelRequire;
	public int unitType;
	
	public void Init(int unitType)
	{
		this.unitType = unitType;
	}	
}
