namespace Library
{
    /// <summary>
    /// Values shared across the library; msgerror holds the last failure of a Helper request.
    /// </summary>
    public static class GlobalVariables
    {
        public static string msgerror;
    }
}
