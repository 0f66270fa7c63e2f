// Device stand-in: the program that plays MainActivity's part and starts the app.
using System;

namespace Docunet.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dispatcher = MainThreadDispatcher.StartThread();
            HeadlessPlatformServices.Install(dispatcher);
            Console.Error.WriteLine("DocunetHost: the app is not in the build yet.");
            return 1;
        }
    }
}
