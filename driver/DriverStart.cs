// Starts the middle compiler and assembler as a program of their own.
internal static class DriverStart
{
    private static void Main(string[] args)
    {
        Driver.RunArgs(args);
    }
}
