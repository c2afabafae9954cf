// Stand-in for the program's hidden string table, which is not part of these files.
// It decodes nothing: GetString returns a placeholder that names the string without giving
// its text, the decimal digits of the id (without its sign) written as the capitals A to J
// (0 = A ... 9 = J), so -1851400189 gives "BIFBEAABIJ".
internal static class ResourceStrings
{
    public static string GetString(int id)
    {
        char[] digits = ((long)id).ToString().TrimStart('-').ToCharArray();
        for (int i = 0; i < digits.Length; i++)
        {
            digits[i] = (char)('A' + (digits[i] - '0'));
        }
        return new string(digits);
    }
}
