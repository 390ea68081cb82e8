/*
 * Reads Template data from XML through the XML container base, for files with the "tx" extension.
 */
using Scorpion.Entities;
using Scorpion.XML;
using System.IO.Compression;
using Assets.Scripts;


namespace Assets.Scripts.Containers
{
    public class TemplateContainer : ContainerBaseXML<Template>
    {
        public override string Extension => "tx";

    }
}
