/*
 * Groups a source SharePoint list item, a destination item and a collection of child items inside
 * SPCopyList. The source item and children are read-only through these accessors, while the
 * destination item can be assigned at any time.
 */
using System.Collections;
using System.Windows.Forms;
using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    public partial class SPCopyList : ViewPointAction
    {
        private partial class DiscussionItem
        {
            public ICollection Children
            {
                get
                {
                    return this.m_children;
                }
            }

            public SPListItem SourceItem
            {
                get
                {
                    return this.m_sourceItem;
                }
            }

            public SPListItem DestItem
            {
                get
                {
                    return this.m_destItem;
                }
                set
                {
                    this.m_destItem = value;
                }
            }
        }

        /// <summary>
        /// Its parameters match the message, buttons and icon passed to MessageBox.Show.
        /// </summary>
        private delegate void ShowDelegate(string sMessage, MessageBoxButtons btn, MessageBoxIcon icon);
    }
}
