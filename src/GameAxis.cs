/// <summary>
/// Names six input axes (left, right and menu), each split into X and Y.
/// </summary>
public enum GameAxis {
  LEFT_X,
  LEFT_Y,
  RIGHT_X,
  RIGHT_Y,
  MENU_X,
  MENU_Y
}
