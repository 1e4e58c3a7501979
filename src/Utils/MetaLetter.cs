namespace Utils
{
    /// <summary>
    /// Class used to generate each letter and it's value in any given language.
    /// </summary>
    public class MetaLetter
    {
        private char _letter;
        /// <summary>
        /// The letter represented in this class
        /// </summary>
        public char Letter { get { return _letter; } }

        private int _frequency;
        /// <summary>
        /// The number of times the letter is repeated in the bag in this language.
        /// </summary>
        public int Frequency { get { return _frequency; } }

        private int _points;
        /// <summary>
        /// The value of the letter in it's language
        /// </summary>
        public int Points { get { return _points; } }

        public MetaLetter(char letter, int freq, int pts)
        {
            _letter = letter;
            _frequency = freq;
            _points = pts;
        }

        /// <summary>
        /// Overload used by the Generate methods, which pass the int constants from LetterDefines.
        /// </summary>
        public MetaLetter(int letter, int freq, int pts)
        {
            _letter = (char)letter;
            _frequency = freq;
            _points = pts;
        }
    }
}
