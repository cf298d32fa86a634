/*
 * Texts come from the members' own names through nameof at compile time, so renaming a method
 * changes the text it returns, and nothing is read at run time. Four forms occur: the bare name,
 * the name followed by numbered format slots, the name behind the platform's directory separator,
 * and a file filter made from two names.
 */
using System.IO;

namespace 뀄
{
    /// <summary>
    /// The command's texts, each looked up by its key: every method answers its own name, with a
    /// slot per argument where the text is formatted.
    /// </summary>
    internal static class Strings
    {
        public static string 꿮() => nameof(꿮);
        public static string 꿯() => nameof(꿯);
        public static string 꿴() => nameof(꿴);
        /// <summary>
        /// Two slots: string.Format(꿺(), "a", "b") gives the name followed by " a b".
        /// </summary>
        public static string 꿺() => nameof(꿺) + " {0} {1}";
        public static string 꿼() => nameof(꿼);
        public static string 꿾() => nameof(꿾);
        public static string 뀀() => nameof(뀀);
        public static string 뀁() => nameof(뀁);
        public static string 뀂() => nameof(뀂);
        public static string 뀃() => nameof(뀃);
        public static string 뀆() => nameof(뀆);
        public static string 뀇() => nameof(뀇);
        public static string 뀈() => nameof(뀈);
        /// <summary>
        /// Three slots, so string.Format needs at least three arguments; with fewer, it throws
        /// FormatException.
        /// </summary>
        public static string 뀉() => nameof(뀉) + " {0} {1} {2}";
        public static string 뀋() => nameof(뀋) + " {0} {1}";
        public static string 뀍() => nameof(뀍);
        public static string 뀎() => nameof(뀎);
        public static string 뀑() => nameof(뀑);
        public static string 뀓() => nameof(뀓);
        public static string 뀗() => nameof(뀗);
        public static string 뀛() => nameof(뀛);
        public static string 뀞() => nameof(뀞);
        public static string 뀟() => nameof(뀟) + " {0}";
        public static string 뀡() => nameof(뀡);
        /// <summary>
        /// Starts with Path.DirectorySeparatorChar, a backslash on Windows, so the text can be
        /// appended straight to a folder path that has no trailing separator.
        /// </summary>
        public static string 뀣() => Path.DirectorySeparatorChar + nameof(뀣);
        public static string 뀥() => nameof(뀥);
        public static string 뀨() => nameof(뀨);
        public static string 뀩() => nameof(뀩);
        public static string 뀪() => nameof(뀪);
        public static string 뀫() => nameof(뀫);
        public static string 뀭() => nameof(뀭);
        public static string 뀰() => nameof(뀰);
        public static string 뀳() => nameof(뀳);
        /// <summary>
        /// Gives 뀴|*.꿼 with both names filled in: the part before the bar is the label, and the
        /// pattern after it matches files ending in 꿼's name. Calling 꿼 keeps that extension equal
        /// to the text of that method.
        /// </summary>
        public static string 뀴() => nameof(뀴) + "|*." + 꿼();
        public static string 뀶() => nameof(뀶);
        public static string 뀷() => nameof(뀷);
        public static string 뀸() => nameof(뀸);
        public static string 뀺() => nameof(뀺);
        public static string 뀽() => nameof(뀽);
        public static string 끀() => nameof(끀);
        public static string 끂() => nameof(끂);
        public static string 끄() => nameof(끄) + " {0} {1} {2}";
        public static string 끅() => nameof(끅);
        public static string 끈() => nameof(끈);
        public static string 끉() => nameof(끉);
        public static string 끊() => nameof(끊);
        public static string 끋() => nameof(끋);
        public static string 끐() => nameof(끐);
        public static string 끒() => nameof(끒);
        public static string 끕() => nameof(끕);
        public static string 끟() => nameof(끟);
        public static string 끠() => nameof(끠);
        public static string 끢() => nameof(끢);
        public static string 끤() => nameof(끤);
        public static string 끪() => nameof(끪);
        public static string 끫() => nameof(끫);
        public static string 끬() => nameof(끬);
        public static string 끭() => nameof(끭) + " {0} {1}";
    }
}
