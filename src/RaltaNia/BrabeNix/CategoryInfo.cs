/*
 * Holds one language choice: the text a list shows and the locale code behind it.
 */
namespace RaltaNia.BrabeNix
{
    public class CategoryInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
