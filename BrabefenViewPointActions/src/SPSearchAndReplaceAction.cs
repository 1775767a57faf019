/*
 * Runs a find-and-replace over one field of a SharePoint list's items. Configure shows a dialog
 * over the list's fields and keeps the resulting expression. RunBatch then fetches the selected
 * items, or all of them, with a CAML query requesting only ID, that field and version-dependent
 * extras. It calls RunAction on each item to evaluate and replace, and commits every change after
 * the loop. Progress goes out through the Fire* events, and the searched, replaced, warning and
 * failure counters build the final message.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Brabefen;
using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// This class handles assesing the action list item and
    /// utilizes other classes to acomplish the task
    /// </summary>
    public class SPSearchAndReplaceAction : Action
    {
        /// <summary>
        /// Only an SPList target is kept; any other node leaves TargetList null, which makes
        /// Configure and RunBatch fail on first use. A default expression exists until Configure
        /// replaces it.
        /// </summary>
        public SPSearchAndReplaceAction(SPNode target) {
			if(target is SPList){
				m_list = (SPList)target;
			}
			m_expression = new SPReplaceExpression();
			this.InitializeLogger();
		}

        #region Parent Members

        public override Action.ActionType Type
        {
            get { return Action.ActionType.OTHER; }
        }

        public override bool SupportsItemType(System.Type ItemType)
        {
            // Accepts SPList and any type derived from it.
            if (ItemType.Equals(typeof(SPList)) || ItemType.IsSubclassOf(typeof(SPList)))
                return true;
            else
                return false;
        }
        public override bool ShowStatusDialog
        {
            get { return true;}
        }

        public override string MenuText
        {
            get { return Name; }
        }

		public override string Name
		{
			get { return "Replace within field"; }
		}

        public override ActionSettings Settings
        {
            get{ return null;}
            set{}
        }

        #endregion

		
		/// <summary>
        /// Read-only prop.  Find and Replace Information
        /// </summary>        
        public SPReplaceExpression Expression
        {
            get{return m_expression;}
        }

        /// <summary>
        /// R/w prop.  Selected List Items
        /// </summary>
        public int[] SelectedIndices
        {
            get{return m_aiIndices;}
            set{m_aiIndices = value;}
        }


        public SPList TargetList
        {
            get{return m_list;}
        }

        

        /// <summary>
        /// pd optionally preselects a field. If the dialog cannot select it, the user is told, but
        /// the dialog still opens. Cancelling returns false and keeps the previous expression.
        /// </summary>
        public virtual bool Configure(PropertyDescriptor pd)
        {
            SearchAndReplaceDialog dialog = new SearchAndReplaceDialog();
            dialog.Properties = this.TargetList.Fields;

            if (pd != null)
            {
                if (dialog.SelectProperty(pd) == false)
                    MessageBox.Show(pd.DisplayName + " cannot be found on this list", "Not Found", MessageBoxButtons.OK, MessageBoxIcon.None);
            }
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return false;
            
            m_expression = dialog.Expression;
            
            return true;
        }


        public override bool Configure()
        {
            return this.Configure(null);
        }

        public override bool Initialize()
        {
            return base.Initialize();
        }

        public override void RunBatch()
        {
            this.Initialize();

            string sMessage = "";

            this.FireBatchStarted();

            if (this.LogActions)
            {
                ViewPointActionLogHeader.PrintHeader(m_logger, null, this.TargetList);
            }

            try 
            {
                

                /////Open the list in the viewpoint, snaps on you            
                try
                {
                    // Fetches only ID and the target field. CheckOutUser and EncodedAbsUrl are
                    // added when the site version string starts with "12", or just EncodedAbsUrl
                    // on a portal site. A fetch error X is rethrown and reported as Error: Could
                    // not get list items: X.
                    string strQuery = this.BuildCAMLIndexQuery();
				    string fields = "<FieldRef Name=\"ID\" /><FieldRef Name=\"" + this.Expression.Property.Name + "\"/>";
				    if(this.TargetList.ParentSite.SharePointVersion.StartsWith("12"))
				    {
					    fields+="<FieldRef Name=\"CheckOutUser\"/><FieldRef Name=\"EncodedAbsUrl\"/>"; 
				    }
				    else if(this.TargetList.ParentSite.IsPortal)
				    {
					    fields+="<FieldRef Name=\"EncodedAbsUrl\"/>";
				    }
				    this.TargetList.FetchData(strQuery, fields);
                    m_listItems = this.TargetList.ListItems;
                }
                catch (Exception e1) { throw new Exception("Could not get list items: " + e1.Message); }

                ///Iterate through and call runAction() on SPListItems
                for (int i=0; i < m_listItems.Count;i++)
                {
                    // Once aborting starts, the remaining items are skipped rather than processed,
                    // but changes already made are still committed below.
                    if (!this.Aborting())
                    {
                        RunAction(i);
                    }
                }

                // All item edits are committed in one call after the loop, so a failure here lands
                // in the catch below as a single batch failure.
                TargetList.ListItems.CommitChanges();

                // Items searched counts every item processed without an exception, whether or not
                // it matched. Warnings and failures appear only when nonzero.
                this.m_sMessage = "Search and Replace Complete\nItems searched: "
                    + this.m_iSuccesses + "\nItems updated: " + this.m_iReplaced;

                m_sMessage =  m_iWarnings > 0 ? m_sMessage + "\nWarnings: " + m_iWarnings : m_sMessage;                
				m_sMessage =  m_iFailures > 0 ? m_sMessage + "\nFailures: " + m_iFailures : m_sMessage;
                                                
            }
            catch (Exception ex)
            {
                sMessage = "Error: " + ex.Message;
                m_sMessage = sMessage;

                this.FireActionStatus(0, 0, sMessage);

                this.m_iFailures++;
            }
            finally
            {
                // Listeners always receive BatchFinished, even after an error.
                this.FireBatchFinished();
            }

            Finalize_();
        }

        /// <summary>
        /// A method for updating the results string and item. 
        /// This method is called from inside the iteration loop.
        /// </summary>
        /// <param name="iCurrent"></param>
        public override void RunAction(int iCurrent)
        {
            SPListItem item = (SPListItem)m_listItems[iCurrent];  
            string sResult;

            sResult = "Updating item (" + (iCurrent+1) + "/" 
                + m_listItems.Count
                + "): " + this.Expression.Property.DisplayName;

            try
            {                
                // Positions are reported 1-based, so the first of 10 items shows as 1/10.
                FireActionStarted(item, sResult, iCurrent+1, m_listItems.Count);
                
                this.Expression.Property.GetValue(item);

                // A matching item is rewritten and counted as replaced, and a miss still counts as
                // searched. Any exception counts as a failure, and FireActionFinished always
                // reports the final text.
                if (m_expression.Evaluate(item))
                {
                    FireActionStatus(0, 0, "Found " + m_expression.Value + " in " + this.Expression.Property.DisplayName);
                    
                    m_expression.EvaluateReplace(item);
                    
                    sResult = "Replaced " + m_expression.Value + " with " + m_expression.ReplaceValue;
                    this.m_iReplaced++;
                }
                else
                    sResult = "Did not find " + m_expression.Value + " in " + this.Expression.Property.DisplayName;

                this.m_iSuccesses++;

            }
            catch (Exception e)
            {
                this.m_iFailures++;
                sResult = "Error: " + e.Message;
            }
            finally
            {
                FireActionFinished(item, sResult, iCurrent + 1, m_listItems.Count);
            }
        }
                         
        /// <summary>
        /// This is a method to set the CAML query for indexes
        /// </summary>
        /// <returns></returns>
        private string BuildCAMLIndexQuery()
        {
            if (this.SelectedIndices == null)
            {
                // Without a selection the query matches every item, because list item IDs start at
                // 1.
                return "<Where><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt></Where>";
            }

            // Builds a right-nested chain of two-way Or nodes; for example, IDs 3, 7 and 9 give
            // Or(Eq 3, Or(Eq 7, Eq 9)). It writes one opening Or per ID except the last, then the
            // last Eq, then the same number of closing tags. An empty array makes the last-index
            // read throw. The capacity is only a size estimate.
            System.Text.StringBuilder sbQuery = new System.Text.StringBuilder("<Where>", 15 + this.SelectedIndices.Length * 80);

            for (int i = 0; i < (this.SelectedIndices.Length - 1); i++)
            {
                sbQuery.Append("<Or><Eq><FieldRef Name =\"ID\"/><Value Type = \"Counter\">");
                sbQuery.Append(this.SelectedIndices[i].ToString());
                sbQuery.Append("</Value></Eq>");
            }

            sbQuery.Append("<Eq><FieldRef Name =\"ID\"/><Value Type = \"Counter\">");
            sbQuery.Append(this.SelectedIndices[this.SelectedIndices.Length - 1].ToString());
            sbQuery.Append("</Value></Eq>");
            
            for (int i = 0; i < (this.SelectedIndices.Length - 1); i++)    
                sbQuery.Append("</Or>");

            sbQuery.Append("</Where>");

            return sbQuery.ToString();     
        }

        /// <summary>
        /// Counts the items where a match was replaced, reported in the completion message.
        /// </summary>
        private int m_iReplaced;

        #region Variable Members

        /// <summary>
        /// Expression for find and replace
        /// </summary>
        private SPReplaceExpression m_expression;

        /// <summary>
        /// Selected indexes
        /// </summary>
        private int[] m_aiIndices;

	    /// <summary>
	    /// List for select items
	    /// </summary>
	    private SPList m_list;

        /// <summary>
        /// Collection or list of items to replace
        /// </summary>
        private SPListItemCollection m_listItems;
       

        #endregion
        
        



    }        
}
