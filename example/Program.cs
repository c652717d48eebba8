using System;
using System.IO;
using dorsato.ToolBox;

// Parses the XML file named by the first argument and writes it back as XML, as JSON and as a dump.
PropertyBagContainer container = PropertyBagContainer.ParseXml(File.OpenRead(args[0]), true, null);

Console.WriteLine(container.XmlString);
Console.WriteLine(container.GetDataContractJsonString());
using (StreamWriter writer = new StreamWriter(Console.OpenStandardOutput()))
    container.Dump(writer);
