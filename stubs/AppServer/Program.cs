// Stand-in for the application server, which can't be had here: it hosts IAppServerWcf over
// net.tcp at the address ServiceWrapper builds for localhost and the given port, so that the
// library's code runs. Its answers are made from each call's input and the session.
using System;
using System.ServiceModel;
using KactusAppServer.ServiceReference;

namespace AppServerStub
{
    public static class Program
    {
        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(),
                "net.tcp://localhost:" + port + "/" + KactusDiscovery.ServiceWrapper<IAppServerWcf>.ServicePath);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("Application server stand-in listening on port " + args[0] + "; Enter ends it.");
            Console.ReadLine();
            host.Close();
        }
    }
}
