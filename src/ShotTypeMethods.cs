/// <summary>
/// Gives each shot type's bonus power: slap shots add 1, wrist shots and any other type add 0.
/// </summary>
public static class ShotTypeMethods
{
  public static int GetPower(this ShotType type)
  {
    var result = 0;

    switch (type)
    {
      case ShotType.Wrist:
        result = 0;
        break;

      case ShotType.Slap:
        result = 1;
        break;
    }

    return result;
  }
}
