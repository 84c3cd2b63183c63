// Each actor gets its own sorting order so that overlapping sprites never flicker
public static class SpriteOrder
{
    const int firstOrder = 0;
    const int lastOrder = short.MaxValue;

    private static int _next = firstOrder;

    public static int GetOrder()
    {
        int order = _next;
        _next = (_next < lastOrder) ? _next + 1 : firstOrder;
        return order;
    }

    public static void Reset()
    {
        _next = firstOrder;
    }
}
