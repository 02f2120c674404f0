/*
 * Holds a language's display text and its locale string.
 */
namespace RentaZo.Models
{
    public class Language
    {
        public string Display { get; set; }

        public string Locale { get; set; }
    }
}
