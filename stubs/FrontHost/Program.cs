/*
 * Stands in for the point-of-sale host program: FrontHost ORDERS.xml FOLDER creates the plugin,
 * publishes each change of ORDERS.xml, disposes the plugin and prints the cheques the loyalty
 * stand-in received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Mirilor.IIKO.Plugin;

namespace FrontHost;

public static class Program
{
	public static void Main(string[] args)
	{
		Host host;
		using (FileStream file = File.OpenRead(args[0]))
		{
			host = (Host)new XmlSerializer(typeof(Host)).Deserialize(file);
		}
		host.Start(args[1]);
		using (new MirilorPlugin())
		{
			foreach (Order change in host.Changes)
			{
				host.Publish(change);
			}
		}
		foreach (List<string> cheque in ChequeApi.Journal)
		{
			Console.WriteLine();
			cheque.ForEach(Console.WriteLine);
		}
	}
}
