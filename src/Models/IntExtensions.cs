namespace CalroMex.Models
{
    public static class IntExtensions
    {
        /// <summary>
        /// Appends the English ordinal suffix, e.g. 1 gives "1st", 22 gives "22nd", 113 gives
        /// "113th".
        /// </summary>
        public static string ToOrdinal(this int number)
        {
            // Numbers ending in 11, 12 or 13 take "th" even though they end in 1 to 3. Negative
            // input gives negative remainders, so it always ends in "th".
            if (number % 100 >= 11 && number % 100 <= 13)
            {
                return number + "th";
            }
            switch (number % 10)
            {
                case 1:
                    return number + "st";
                case 2:
                    return number + "nd";
                case 3:
                    return number + "rd";
                default:
                    return number + "th";
            }
        }
    }
}
