/*
 * Holds one printable report row: a label, an amount and sub-line HTML.
 */
namespace Simplify.Reports
{
    public class PrintList
    {
        public string Text { get; set; }
        public decimal Value { get; set; }
        public string SubText {get;set;}
    }
}
