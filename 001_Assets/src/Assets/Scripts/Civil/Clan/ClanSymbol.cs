/// <summary>
/// Maps a symbol index to a name; an index past the end falls back to entry 0.
/// </summary>
public class ClanSymbol {
  public static string[] symbols = new string[]{ "default_symbol" };

  public static string Get (int index) {
    if(index >= symbols.Length) {
      index = 0;
    }
    return symbols[index];
  }
}
