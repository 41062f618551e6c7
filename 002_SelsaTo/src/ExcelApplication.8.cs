namespace SelsaTo
{
    public partial class ExcelApplication
    {
    }
}
