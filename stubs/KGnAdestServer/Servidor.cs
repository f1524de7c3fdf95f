// Stand-in for the Kactus application server: opens the IKGnAdestWCF service over net.tcp.
namespace KGnAdestServer
{
    using System;
    using System.ServiceModel;
    using System.Threading;
    using KGnAdestBD.ServiceReference;

    public static class Servidor
    {
        public static ServiceHost Abrir(string servidor)
        {
            ServiceHost host = new ServiceHost(typeof(KGnAdestWCF));
            host.AddServiceEndpoint(typeof(IKGnAdestWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + servidor + "/KGnAdestWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Abrir(args.Length > 0 ? args[0] : "localhost:8523");
            Console.WriteLine(host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
