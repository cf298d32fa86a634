using Autodesk.Revit.UI;
using System;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RevitToolkit
{
    /// <summary>
    /// What a panel button shows and which command class it runs.
    /// </summary>
    public class PanelButtonData
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public string ImagePath { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public string ToolTipImage { get; set; }
        public Type CommandType { get; set; }

        /// <summary>
        /// The push button runs CommandType, found by its full name in the assembly that holds it.
        /// </summary>
        public PushButtonData makeButtonData()
        {
            return new PushButtonData(Name, Text, CommandType.Assembly.Location, CommandType.FullName);
        }
    }

    /// <summary>
    /// A push button ready for the ribbon, with the tooltip video that RibbonTabBuilder adds.
    /// </summary>
    public class RibbonButtonData
    {
        private readonly PushButtonData buttonData;

        public string VideoName { get; set; }
        public string VideoUri { get; set; }

        public RibbonButtonData(PushButtonData buttonData)
        {
            this.buttonData = buttonData;
        }

        public PushButtonData makeButtonData()
        {
            return buttonData;
        }
    }

    public class BrirenorButtonData : RibbonButtonData
    {
        /// <summary>
        /// Completes the push button with its texts and images; the images are PNG resources of
        /// the command's assembly.
        /// </summary>
        public BrirenorButtonData(PushButtonData buttonData, string name, string text, string imagePath, string toolTip, string longDescription, string toolTipImage, Type commandType, string videoName)
            : base(buttonData)
        {
            buttonData.ToolTip = toolTip;
            buttonData.LongDescription = longDescription;
            // Only a button with an image loads one.
            if (!String.IsNullOrEmpty(imagePath) || !String.IsNullOrEmpty(toolTipImage))
            {
                LoadImages(buttonData, commandType.Assembly, imagePath, toolTipImage);
            }
            VideoName = videoName;
        }

        private static void LoadImages(PushButtonData buttonData, Assembly assembly, string imagePath, string toolTipImage)
        {
            if (!String.IsNullOrEmpty(imagePath))
            {
                buttonData.LargeImage = LoadPngImageSource(assembly, imagePath);
            }
            if (!String.IsNullOrEmpty(toolTipImage))
            {
                buttonData.ToolTipImage = LoadPngImageSource(assembly, toolTipImage);
            }
        }

        private static ImageSource LoadPngImageSource(Assembly assembly, string sourceName)
        {
            var decoder = new PngBitmapDecoder(assembly.GetManifestResourceStream(sourceName),
                BitmapCreateOptions.PreservePixelFormat,
                BitmapCacheOption.Default);
            return decoder.Frames[0];
        }
    }
}
