/// <summary>
/// Four string fields describing one translation: name, path, code and font.
/// </summary>
public struct Translation {
  public string name;
  public string path;
  public string code;
  public string font;
}
