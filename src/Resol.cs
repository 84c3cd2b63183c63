/// <summary>
/// An integer width and height pair; as a struct it is copied on assignment.
/// </summary>
public struct Resol {
  public int width;
  public int height;
}
