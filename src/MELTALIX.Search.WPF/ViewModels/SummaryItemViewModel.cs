/*
 * One title and value pair of the summary.
 */
namespace MELTALIX.Search.WPF.ViewModels
{
    public class SummaryItemViewModel : ViewModelBase
    {
        public string Title { get; set; }
        public string Value { get; set; }
    }
}
