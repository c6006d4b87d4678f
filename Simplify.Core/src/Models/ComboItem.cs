namespace Simplify.Core.Models
{
    /// <summary>
    /// One entry of a combo box: the text it shows and the number it stands for.
    /// </summary>
    public class ComboItem
    {
        public string Text { get; set; }
        public int Value { get; set; }
    }
}
