/// <summary>
/// Writes a number with a dot between each group of three digits: "1234567" gives "1.234.567".
/// </summary>
public static class TextNumberDotDivider
{
    public static string Convert(string number)
    {
        int start = number.StartsWith("-") ? 1 : 0;
        for (int i = number.Length - 3; i > start; i -= 3)
        {
            number = number.Insert(i, ".");
        }
        return number;
    }
}
