/*
 * Calls the engine's entry points as a console caller would: it sets credentials when given
 * exactly three arguments, starts a zeroed engine with an empty address, then prints the login
 * address written into a 1024-char stack buffer.
 */
using System;

// Usage: Example [CLIENT_ID CLIENT_SECRET API_KEY]; with no arguments the defaults stand.
internal static class Program
{
    private static unsafe void Main(string[] args)
    {
        if (args.Length == 3)
        {
            fixed (char* id = args[0], secret = args[1], key = args[2])
                Console.WriteLine("SetCredentials: " + Module1.SetCredentials(id, secret, key));
        }

        YouTubeEngine engine = default;
        char* loginUrl = stackalloc char[1024];
        fixed (char* lasUrl = "")
            Console.WriteLine("YTInitApi: " + Module1.YTInitApi(&engine, lasUrl));
        Console.WriteLine("YTCalLoginUrl: " + Module1.YTCalLoginUrl(&engine, loginUrl));
        // new string reads up to the first null character, so the call has to end what it writes
        // with one inside the 1024 chars.
        Console.WriteLine(new string(loginUrl));
    }
}
