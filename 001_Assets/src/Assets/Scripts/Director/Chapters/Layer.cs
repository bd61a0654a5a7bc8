// The render layers the chapters move the interface between: the game's own UI layer and the one the tutorial draws above the rest.
public enum Layer
{
	UI = 8,
	UITutorial = 20
}
