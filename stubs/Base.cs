// Stand-in for the CMS host: CMS.Base and its web controls, thin subclasses of the System.Web ones.
using System.Web.UI.WebControls;

namespace CMS.Base
{
    public enum UserPrivilegeLevelEnum
    {
        None = 0,
        GlobalAdmin = 1
    }
}

namespace CMS.Base.Web.UI
{
    public class CMSDropDownList : DropDownList { }

    public class CMSRadioButtonList : RadioButtonList { }

    public class LocalizedLabel : Label { }

    public class MessagesPlaceHolder : PlaceHolder { }

    public class UITreeView : TreeView { }

    public class ExtendedTextArea : TextBox
    {
        public ExtendedTextArea()
        {
            TextMode = TextBoxMode.MultiLine;
        }
    }
}
