// Stand-in for the program's hidden string table, which is not part of these files.
// It decodes nothing: GetString returns a placeholder that names the string without giving
// its text, the decimal digits of the id (without its sign) written as the fullwidth capitals
// U+FF21 to U+FF2A (0 = Ａ ... 9 = Ｊ), so -1851400189 gives "ＢＩＦＢＥＡＡＢＩＪ". No typed ASCII
// character is part of a placeholder.
internal static class ResourceStrings
{
    public static string GetString(int id)
    {
        char[] digits = ((long)id).ToString().TrimStart('-').ToCharArray();
        for (int i = 0; i < digits.Length; i++)
        {
            digits[i] = (char)('\uFF21' + (digits[i] - '0'));
        }
        return new string(digits);
    }
}
