// Stand-in for the CAD host's civil graphics API (Bentley.CifNET.Graphics): plain in-memory implementation for building and testing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bentley.CifNET.GeometryModel.SuperElevation;
using Bentley.CifNET.Objects;

namespace Bentley.CifNET.Graphics
{
    /// <summary>
    /// How an object is drawn: the template (style) attached to it.
    /// </summary>
    public interface ISymbologyProxy
    {
        uint Id { get; }
        void AttachTemplate(string templatePath);
    }

    /// <summary>
    /// Gives each object one symbology proxy.
    /// </summary>
    public static class SymbologyProxyProvider
    {
        private class SymbologyProxy : ISymbologyProxy
        {
            public uint Id { get; set; }

            public void AttachTemplate(string templatePath)
            {
            }
        }

        private static readonly ConditionalWeakTable<object, SymbologyProxy> s_proxies = new ConditionalWeakTable<object, SymbologyProxy>();
        private static uint s_nextId = 1;

        public static ISymbologyProxy GetOrAttachObjectsSymbologyProxy(IObjectSpace objectSpace, object item)
        {
            return s_proxies.GetValue(item, o =>
            {
                SymbologyProxy proxy = new SymbologyProxy { Id = s_nextId++ };
                objectSpace?.PersistChanges(proxy);
                return proxy;
            });
        }
    }

    /// <summary>Special symbology values.</summary>
    public static class SymbologyValue
    {
        /// <summary>Colour taken from the level.</summary>
        public const uint ColorByLevel = 0xFFFFFFC0;
    }

    /// <summary>Colour, and so on, of an element.</summary>
    public class Symbology
    {
        public uint Color { get; }
    }

    /// <summary>A level name with the symbology used on it.</summary>
    public class LevelSymbology
    {
        public string Level { get; }
        public Symbology Symbology { get; } = new Symbology();
    }
}
