/*
 * Describes a Revit ribbon button and turns it into a PushButtonData. The assembly that defines
 * the stored type supplies the command assembly path, the command class name and the embedded PNG
 * icons. GetFullPath separately resolves the Address property against that assembly's folder. The
 * pulldown subclass only forwards its arguments to the base constructor.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace Norrelio {
    /// <summary>
    ///     Describes a ribbon push button and builds its PushButtonData.
    /// </summary>
    class NorrelioButton {
        /// <summary>
        /// Both the command assembly path and the command class name are taken from this type.
        /// </summary>
        private Type _type;
        
        public string Name { get; internal set; }
        public string ToolTip { get; internal set; }
        public string LongDescription { get; internal set; }
        public string ContextualHelpUrl { get; internal set; }
        public string SmallImageName { get; internal set; }
        public string LargeImageName { get; internal set; }
        public string Address { get; internal set; }
        
        public NorrelioButton(Type type, string name, string toolTip,
            string longDescription, string contextualHelpUrl,
            string smallImageName, string largeImageName, string address,
            string assemblyLocationPath = null) {
            _type = type;
            Name = name;
            ToolTip = toolTip;
            LongDescription = longDescription;
            ContextualHelpUrl = contextualHelpUrl;
            SmallImageName = smallImageName;
            LargeImageName = largeImageName;
            Address = address;
        }

        public PushButtonData GetButton() {
            // Name serves as both the internal button name and the visible text.
            var pushData = new PushButtonData(Name, Name,
                Assembly.GetAssembly(_type).Location, GetAddress());
            
            pushData.ToolTip = ToolTip;
            pushData.LongDescription = LongDescription;
            pushData.Image = LoadPngImageSource(SmallImageName);
            pushData.LargeImage = LoadPngImageSource(LargeImageName);
            // Contextual help is attached only when a URL was given.
            if (ContextualHelpUrl != null)
                pushData.SetContextualHelp(new ContextualHelp
                    (ContextualHelpType.Url, ContextualHelpUrl));

            return pushData;
        }

        /// <summary>
        /// Returns the type's namespace-qualified name, not the Address property.
        /// </summary>
        public string GetAddress() {
            return _type.FullName;
        }
        
        /// <summary>
        /// sourceName must be the full manifest resource name. A name that is not found gives a
        /// null stream, which the decoder cannot read.
        /// </summary>
        private ImageSource LoadPngImageSource(string sourceName) {
            var assemblyResource = _type.Assembly
                .GetManifestResourceStream(sourceName);
            var decoder = new PngBitmapDecoder(assemblyResource,
                BitmapCreateOptions.PreservePixelFormat,
                BitmapCacheOption.Default);

            // Only the first frame of the PNG is used as the icon.
            return decoder.Frames[0];
        }

        public string GetFullPath()
        {
            string AssemblyPath = Path.GetDirectoryName(Assembly.GetAssembly(_type).Location);
            // For example, a folder of C:\addins and an Address of tool.exe give
            // C:\addins\tool.exe. A rooted Address is returned unchanged by Path.Combine.
            return Path.Combine(AssemblyPath, Address);

        }
    }

    class NorrelioPulldownButton : NorrelioButton {
        public NorrelioPulldownButton(Type type, string name, string toolTip,
            string longDescription, string contextualHelpUrl,
            string smallImageName, string largeImageName, string address,
            string assemblyLocationPath = null) : base(type, name, toolTip,
                longDescription, contextualHelpUrl,
                smallImageName, largeImageName, address,
                assemblyLocationPath)
        {

        }
    }
}
