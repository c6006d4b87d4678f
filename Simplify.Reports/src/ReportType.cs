namespace Simplify.Reports
{
    /// <summary>
    /// The sales report types, numbered as the report dialog offers them.
    /// </summary>
    public enum ReportType
    {
        ProductWiseSales = 1,
        InvoiceWiseSales = 2,
        TaxWiseSalesRegister = 3,
        PendingInvoices = 4,
        ManufacturerWiseSales = 55,
        ItemCategoryWiseSales = 66
    }
}
