/// <summary>
/// Shared symbol markup for clicks and credits; the padding spaces are part of each value.
/// </summary>
public class Strings
{
    public static string CreditSymbol = " [cr]";
    public static string ClickSymbol = "[C] ";
}
