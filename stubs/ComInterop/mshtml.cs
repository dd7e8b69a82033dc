// Stand-in for the COM interop assembly mshtml (Internet Explorer's document object model):
// only the members that MainForm.SelectStart calls. There is no IE engine off Windows.
namespace mshtml
{
    public interface IHTMLEventObj
    {
        object returnValue { get; set; }
    }

    public interface IHTMLWindow2
    {
        IHTMLEventObj @event { get; }
    }
}
