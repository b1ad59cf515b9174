// Stand-ins for servers that run beside the hardware, for trying the program without it. The
// first argument picks the mode:
//   receiver <port> <serial> <product>   a receiver server on 127.0.0.1:<port> serving one
//                                        receiver (see StandInReceiverServer)
//   stream [port]                        a PXGF stream server on 127.0.0.1:[port] (12000 by
//                                        default) printing the chunks (see StandInStreamServer)
using System;
using System.Threading;

namespace rendalin.taltatro.stubs
{
    internal static class Program
    {
        private static int Main(string[] aArgs)
        {
            string lMode = (aArgs.Length > 0) ? aArgs[0] : String.Empty;
            switch (lMode)
            {
            case "receiver":
                return _RunReceiver(aArgs);
            case "stream":
                return _RunStream(aArgs);
            default:
                Console.Error.WriteLine("usage: stubs receiver <port> <serial> <product>");
                Console.Error.WriteLine("       stubs stream [port]");
                return 1;
            }
        }

        private static int _RunReceiver(string[] aArgs)
        {
            if (aArgs.Length != 4)
            {
                Console.Error.WriteLine("usage: stubs receiver <port> <serial> <product>");
                return 1;
            }
            StandInReceiverServer lServer = new StandInReceiverServer(ushort.Parse(aArgs[1]), aArgs[2], aArgs[3]);
            lServer.Start();
            Console.WriteLine("Stand-in receiver " + aArgs[2] + " (" + aArgs[3] + ") on 127.0.0.1:" + aArgs[1] + "; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static int _RunStream(string[] aArgs)
        {
            if (aArgs.Length > 2)
            {
                Console.Error.WriteLine("usage: stubs stream [port]");
                return 1;
            }
            ushort lPort = (aArgs.Length == 2) ? ushort.Parse(aArgs[1]) : (ushort)12000;
            StandInStreamServer lServer = new StandInStreamServer(lPort);
            lServer.Start();
            Console.WriteLine("Stand-in stream server on 127.0.0.1:" + lPort + "; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
