// Stand-in for the Kactus application server: opens the IKGnAdestWCF service over net.tcp.
namespace KGnAdestServer
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using KGnAdestBD.ServiceReference;

    public static class Servidor
    {
        public static ServiceHost Abrir(string servidor)
        {
            ServiceHost host = new ServiceHost(typeof(KGnAdestWCF));
            host.AddServiceEndpoint(typeof(IKGnAdestWCF), new CustomBinding(new BinaryMessageEncodingBindingElement(), new TcpTransportBindingElement()), "net.tcp://" + servidor + "/KGnAdestWCF");
            host.Open();
            object escucha = host.ChannelDispatchers[0].Listener;
            escucha.GetType().GetField("accepted_channels", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(escucha, new SinCanales());
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Abrir(args.Length > 0 ? args[0] : "localhost:8523");
            Console.WriteLine(host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        // Mono's net.tcp listener, each time it takes a client, reads the sockets of the channels it has handed out,
        // and loses that client when one of them is being closed at that moment; so it is left no such list.
        class SinCanales : SynchronizedCollection<IDuplexSessionChannel>
        {
            protected override void InsertItem(int index, IDuplexSessionChannel item)
            {
            }
        }
    }
}
