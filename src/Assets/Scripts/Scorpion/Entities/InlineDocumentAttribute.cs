/*
 * Attribute carrying one text string set by its constructor; PanelElementTypes uses it to describe
 * each value.
 */
using System;

namespace Scorpion.Entities
{
    internal class InlineDocumentAttribute : Attribute
    {
        public string Name { get; private set; }

        public InlineDocumentAttribute(string name)
        {
            Name = name;
        }
    }
}
