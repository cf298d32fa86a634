/*
 * Fixed texts for the toolkit: the 36 characters of UuidAlphabet, the messages for merging lines
 * and for placing an image, and two pieces of a message about a missing tooltip video.
 */
namespace RevitToolkit
{
    /// <summary>
    /// The toolkit's texts.
    /// </summary>
    public static class Localize
    {
        public const string UuidAlphabet = "0123456789abcdefghijklmnopqrstuvwxyz";
        public const string DividLine = "분리선";
        public const string ErrorNonLine = "Only lines can be merged.";
        public const string ErrorCanNotMergeLine = "The lines do not lie on one line and cannot be merged.";
        public const string ImageMakeError = "The active view does not support placing an image.";
        /// <summary>
        /// Two format slots, filled by string.Format.
        /// </summary>
        public const string ImageMakeError1 = "The image could not be placed: {0}: {1}";
        /// <summary>
        /// The trailing space here and the leading space in ButtonCreateProcessCheckDir keep a name
        /// placed between them apart from the words.
        /// </summary>
        public const string ButtonCreateProcessError = "The tooltip video ";
        public const string ButtonCreateProcessCheckDir = " is missing; check the add-in's folder.";
    }
}
