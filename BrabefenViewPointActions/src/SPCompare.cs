/*
 * Runs one or more saved copy batches and then checks what they produced against their sources.
 * Each constructor sets the batch list, a parallel list of results-file names, and either save
 * mode or check mode; CompareToStandard is always the opposite of SaveResults. RunBatch calls
 * RunAction once per batch index, and each RunAction call appends exactly one pass/fail flag to
 * m_lbResults. RunBatch then reads those flags back by the same index for its summary. In save
 * mode the node comparison text becomes the standard file; in check mode that file is reloaded,
 * matched line by line, and a report is written beside the batch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	/// An action that compares the nodes on a source tree to their cousins on the destination
	/// </summary>
	public class SPCompare : Action
	{

		#region Variable Members

		#region Parent Members 

		/// <see cref="Action.Type"/>
		public override ActionType Type
		{
			get { return ActionType.OTHER; }
		}

		/// <see cref="Action.SupportsItemType"/>
		public override bool SupportsItemType(Type ItemType)
		{
			return true;
		}

		/// <see cref="Action.ShowStatusDialog"/>
		public override bool ShowStatusDialog
		{
			// Progress is written to the console, so no status dialog is requested.
			get { return false; }
		}


		/// <see cref="Action.Settings"/>
		public override ActionSettings Settings
		{
			// No settings object is exposed and assignments are discarded; all configuration comes
			// from the constructor arguments.
			get { return null; }
			set
			{
                //no op
			}
		}


        /// <see cref="Action.Name"/>
        public override string Name
        {
            get { return "Compare nodes"; }
        }

        /// <see cref="Action.MenuText"/>
        public override string MenuText
        {
            get { return Name; }
        }


		#endregion


        #region SPCompare Specific

        /// <summary>
        /// Every constructor sets this to recurse into child nodes and log everything. It is the
        /// options object passed to each source-to-target CompareTo call.
        /// </summary>
        private SPNodeCompareOptions m_options = null;

        /// <summary>
        /// Options for determining how this compare action determines if two items are equal
        /// </summary>
        public SPNodeCompareOptions ComparisonOptions
        {
            get { return m_options; }
        }


		/// <summary>
		/// The collection of batch file names
		/// </summary>
		public string[] BatchFileNames
		{
			get { return m_sBatchFileNames; }
		}
		private string[] m_sBatchFileNames;

        /// <summary>
        /// The file name that the comparision results will be saved to or compared against
        /// </summary>
        public string[] ResultFileNames
        {
            get { return m_sResultFileNames; }
        }
        /// <summary>
        /// Parallel to m_sBatchFileNames: entry i is the standard written or read for batch i.
        /// </summary>
        private string[] m_sResultFileNames;


        /// <summary>
        /// When set to true, the comparson report will be saved to the disk.
        /// When false, the outcome of the comparison will be left console printed
        /// </summary>
        public bool SaveResults
        {
            get { return m_bSaveResults; }
        }
        private bool m_bSaveResults = false;


        /// <summary> 
        /// Boolean to determine whether or not verbose console reporting is active
        /// </summary>
        public bool VerboseConsoleReporting
        {
            get { return m_bVerbose; }
        }

        private bool m_bVerbose = true;


        /// <summary>
        /// Determines whether or not to compare the report to a previously created report
        /// </summary>
        public bool CompareToStandard
        {
            get { return m_bCompareToStandard; }
        }

        private bool m_bCompareToStandard = true;

        /// <summary>
        /// Holds one flag per RunAction call, in call order; RunBatch relies on entry i belonging
        /// to batch i.
        /// </summary>
        private List<bool> m_lbResults = new List<bool>();

		#endregion

		#endregion


		#region Constructors

		/// <summary>
		/// Takes every *.bcp file directly in batchDir, without subfolders, and derives its results
		/// name by replacing the extension. For example, run1.bcp gives run1_Results.txt in the
		/// same folder. An empty folder yields empty arrays, so RunBatch runs nothing.
		/// </summary>
		public SPCompare(DirectoryInfo batchDir, bool save, bool verbose)
		{
			List<string> batches = new List<string>();
			List<string> results = new List<string>();

			foreach(FileInfo file in batchDir.GetFiles("*.bcp", SearchOption.TopDirectoryOnly))
			{
				string s = file.FullName;
				batches.Add(s);
				results.Add(s.Substring(0, s.LastIndexOf('.')) + "_Results.txt");
			}

			m_sBatchFileNames = batches.ToArray();
			m_sResultFileNames = results.ToArray();
			m_bSaveResults = save;
			// Saving and checking exclude each other: a save run creates the standard, and any
			// other run checks against it.
			m_bCompareToStandard = !SaveResults;
			m_bVerbose = verbose;

			m_options = new SPNodeCompareOptions();
			m_options.Recurse = true;
			m_options.LoggingOptions = SPNodeCompareLogOptions.All;
		}

        /// <summary>
        /// Compare constructor.
        /// </summary>
        /// <param name="sBatchFileName"></param>
        /// <param name="sResultFileName">leave as null to use the default results file name</param>
        /// <param name="save"></param>
        /// <param name="verbose"></param>
        public SPCompare(string sBatchFileName, string sResultFileName, bool save, bool verbose)
        {
            if (sBatchFileName != null)
            {
                // Any batch name is accepted; one that cannot be opened fails when the batch runs.
                m_sBatchFileNames = new string[]{sBatchFileName};
            }
            else
                throw new Exception("Batch file cannot be null");

            if (sResultFileName != null)
                m_sResultFileNames = new string[]{sResultFileName};

            // The default results name is the batch path with its extension replaced, so
            // report.bcp gives report_Results.txt. A batch name with no '.' makes LastIndexOf
            // return -1, and Substring then throws.
            if (sResultFileName == null)
                m_sResultFileNames = new string[] {sBatchFileName.Substring(0, sBatchFileName.LastIndexOf('.')) + "_Results.txt" }; 

            m_bSaveResults = save; 
            m_bCompareToStandard = !SaveResults;
            m_bVerbose = verbose;

            m_options = new SPNodeCompareOptions();
            m_options.Recurse = true;
            m_options.LoggingOptions = SPNodeCompareLogOptions.All;
        }


		/// <summary>
		/// Compare constructor for an array of batches and results (0 to 1 length mismatch allowed)
		/// </summary>
		/// <param name="sBatchFiles"></param>
		/// <param name="sResultFiles"></param>
		/// <param name="save"></param>
		/// <param name="verbose"></param>
		public SPCompare(string[] sBatchFiles, string[] sResultFiles, bool save, bool verbose)
		{
			// The result array always matches the batch count. Entry i comes from sResultFiles
			// when it has one, otherwise it is derived from batch i, so batches a.bcp and b.bcp
			// with results {x.txt} give x.txt and b_Results.txt. Extra result names are ignored,
			// and a null sResultFiles fails when its Length is read.
			m_sBatchFileNames = sBatchFiles;
			m_sResultFileNames = new string[m_sBatchFileNames.Length];

			for (int i = 0; i < m_sBatchFileNames.Length; i++)
			{
				if (sResultFiles.Length > i)
					m_sResultFileNames[i] = sResultFiles[i];
				else
				{
					string file = m_sBatchFileNames[i];
					m_sResultFileNames[i] = file.Substring(0, file.LastIndexOf('.')) + "_Results.txt";
				}
			}

			m_bSaveResults = save;
			m_bCompareToStandard = !SaveResults;
			m_bVerbose = verbose;

            m_options = new SPNodeCompareOptions();
            m_options.Recurse = true;
            m_options.LoggingOptions = SPNodeCompareLogOptions.All;
		}

		#endregion


		#region Methods

        #region Parent Methods

        /// <see cref="Action.RunBatch"/>
		public override void RunBatch()
		{
			Initialize();

            for (int i = 0; i < BatchFileNames.Length; i++)
                RunAction(i);

            // The summary appears only in check mode. It prints each batch with [Passed] when its
            // RunAction recorded true, then the totals; for example, 3 batches with one false
            // print Total Passes 2 and Total Failures 1, and the failure line is omitted when all
            // pass.
            if (CompareToStandard && SaveResults == false)
            {
                int successes = 0;
                Console.WriteLine();
                for (int i = 0; i < BatchFileNames.Length; i++)
                {
                    string result;

                    if (m_lbResults[i])
                    {
                        result = m_sBatchFileNames[i] + " [Passed]";
                        successes++;
                    }
                    else
                        result = m_sBatchFileNames[i] + " [Failed]";

                    Console.WriteLine(result);
                }

                Console.WriteLine("Total Passes:\t" + successes);

                if (successes != BatchFileNames.Length)
                    Console.WriteLine("Total Failures:\t" + (BatchFileNames.Length - successes));
            }
			Finalize_();
		}


        /// <see cref="Action.RunAction"/>
		public override void RunAction(int iCurrent)
		{
			// Works in three stages: replay batch iCurrent through an SPCopyList, compare each
			// copied node with its source, then write the standard or a report. Every early return
			// records false first, so m_lbResults stays aligned with batch indices.
			Console.WriteLine();
            string file = BatchFileNames[iCurrent];
            string resultsFile = ResultFileNames[iCurrent];
			///Load the operations
			SPCopyList batch = new SPCopyList();
            if (file != null)
            {
                // A batch that fails to open or run counts as failed, and both comparison and file
                // output are skipped.
                try
                {
                    Console.WriteLine("Running " + file);
                    batch.CopyOperations.Open(file);
                    batch.RunBatch();
                }
                catch(Exception ex)
                {
                    Console.WriteLine("Run batch failed: " + ex.Message);
                    m_lbResults.Add(false);
                    return;
                }
            }
			
			Console.WriteLine();

			string[] oldReport = null;

            //Open up the existing comparison results
            if (CompareToStandard)
            {
                 // A missing or unreadable standard also counts as a failed batch.
                 try
                {
                    Console.WriteLine("Loading comparison standard from " + resultsFile);
                    FileStream txtReader = new FileStream(resultsFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    byte[] pReadingBuffer = new byte[txtReader.Length];
                    // Skips the two-byte FF FE marker that the save branch writes, then decodes
                    // the rest as little-endian UTF-16.
                    txtReader.Position = 2;
                    txtReader.Read(pReadingBuffer, 0, pReadingBuffer.Length - 1);
					UnicodeEncoding encoding = new UnicodeEncoding();
					string fileContents = encoding.GetString(pReadingBuffer);
                    // Splitting on '\r' alone leaves a leading '\n' on every line after the first,
                    // which the difference output strips later.
                    oldReport = fileContents.Split(new char[]{'\r'});
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Cannot open known standard file: " + ex.Message);
                    m_lbResults.Add(false);
                    return;
                }
            }
			

			StringWriter sw = new StringWriter();

			SPNodeCompareResults results = new SPNodeCompareResults();
		
			StringWriter resultswriter = new StringWriter();

            SPNodeCompareOptions iCompare = new SPNodeCompareOptions();
            iCompare.LoggingOptions = SPNodeCompareLogOptions.All;

			SPNodeCompareResults batchresults = new SPNodeCompareResults();

			// This is the line offset into oldReport where the current operation's section starts.
			// It advances only for operations that were actually compared, just as save mode
			// writes text only for those operations.
			int oldLine = 0;

			// This is the AND of every operation's pass flag; it stays true when no operation is
			// checked.
			bool bComparedSame = true;

			for (int i = 0; i < batch.CopyOperations.Count; i++)
			{
				SPCopyListOperation opCurr = batch.CopyOperations[i];

				// The target is null for role-membership and selected-item operations, which are
				// then skipped without any output.
				SPNode target = GetTargetNodeFromOperation(opCurr);

				SPNode source = opCurr.SourceNode.Node;

                // A fresh writer per operation keeps result limited to this node's comparison
                // text.
                StringWriter resultsWriter = new StringWriter();

				if (target != null)
				{

					string operation = opCurr.GetType().ToString();
					// Keeps only the class name after the last '.', so a full type name ending in
					// .SPCopySiteOperation becomes SPCopySiteOperation.
					operation = operation.Substring(operation.LastIndexOf('.') + 1);

					string sessionString = "Comparing " + operation + ": " + opCurr.SourceNode + " to " + opCurr.DestinationContainer;

					resultswriter.WriteLine(sessionString);

					Console.WriteLine("\r\n" + sessionString);

					results += source.CompareTo(target, this.ComparisonOptions, resultsWriter);

                    string result = resultsWriter.ToString();

					// sw gathers the raw comparison text of all operations, and save mode writes
					// it as the standard.
					sw.Write(result);

					// The text is split the same way as the standard, so line j here lines up with
					// line oldLine + j there.
					string[] comparedSplit = result.Split(new char[]{'\r'});
					///Compare
					/// Check the comparison against the known comparison values
					

					if(oldReport != null)
					{
						bool bComparedPassed = true; //1st true = success

						List<int> lsDiffIndex = new List<int>();

						//check the various properties for any discrepancies
						if (oldReport.Length >= (comparedSplit.Length + oldLine))
						{
							// The standard must hold at least this operation's pieces past
							// oldLine; for example, oldLine 4 with 3 pieces needs 7 entries. The
							// last piece, after the final '\r', is not compared. Lines pass when
							// both or neither contain [Different], so wording changes alone do not
							// fail a check.
							for (int j = 0; j < comparedSplit.Length - 1; j++)
							{
								string expected = oldReport[j + oldLine];
								string compared = comparedSplit[j];

								if (compared.Contains("[Different]") && expected.Contains("[Different]") == false 
									|| compared.Contains("[Different]") == false && expected.Contains("[Different]"))
								{

                                    bComparedPassed = false;
                                    lsDiffIndex.Add(j);                                   
                            	}
							}
						}
						else
						{
							Console.WriteLine("Known standard is shorter than new comparison result.");
							// A short standard fails the operation without indexed differences.
							// The console then shows only the summary line, or nothing in verbose
							// mode.
							bComparedPassed = false;
						}
						
						if (bComparedPassed == false)
						{
							// Diff ending
							sessionString = "Comparison results [Different]" ;

							///Write out line numbers of difference to be string
							StringWriter sessionStringWriter = new StringWriter();

                            for (int iIndex = 0; iIndex < lsDiffIndex.Count; iIndex++)
                            {
                                int iCurrentPosition = lsDiffIndex[iIndex];

                                // Differences are reported by their index in the standard. The
                                // leading '\n' left by the split is removed, and embedded breaks
                                // are indented to stay under the entry.
                                string expected = oldReport[oldLine + iCurrentPosition];
                                expected = expected.StartsWith("\n") ? expected.Substring(1) : expected;
                                expected = expected.Replace("\n", "\n\t\t");

                                string compared = comparedSplit[iCurrentPosition];
                                compared = compared.StartsWith("\n") ? compared.Substring(1) : compared;
                                compared = compared.Replace("\n", "\n\t\t");

                                sessionStringWriter.WriteLine("\tDifference at line " + (oldLine + iCurrentPosition) );
                                sessionStringWriter.WriteLine("\t\tExpected result: " + expected);
                                sessionStringWriter.WriteLine("\t\tCompared result: " + compared);
                            }

							// The report receives the detail lines even when the console shows
							// only the one-line summary.
							resultswriter.Write(sessionStringWriter);

							if (VerboseConsoleReporting)
								Console.Write(sessionStringWriter);
							else
								Console.WriteLine(sessionString + "\r\n");
						}
						else
						{
							sessionString = "Comparison results [Same]" ;
							Console.WriteLine(sessionString);
							resultswriter.WriteLine(sessionString + "\r\n");
						}

						resultswriter.WriteLine();
						bComparedSame &= bComparedPassed;
						// Advances past the compared lines; for example, 3 pieces move the offset
						// by 2.
						oldLine += comparedSplit.Length - 1;
					}
				}

			}

			// done comparing
			m_lbResults.Add(bComparedSame);


            // Write out the File
            if (SaveResults)
            { 
                if (VerboseConsoleReporting)
                    Console.Write(sw.ToString());

                // FileMode.Create overwrites an existing standard. The FF FE bytes written first
                // are the little-endian UTF-16 byte order mark, which the check branch skips by
                // starting at offset 2.
                FileStream fileStream = new FileStream(resultsFile, FileMode.Create);

                byte[] byteBuffer;

                UnicodeEncoding encoding = new UnicodeEncoding();

                byteBuffer = encoding.GetBytes(sw.ToString());

                fileStream.WriteByte(0xFF);
                fileStream.WriteByte(0xFE);

                fileStream.Write(byteBuffer, 0, byteBuffer.Length);

                fileStream.Flush();
                fileStream.Close();
            }
            
        
			//Write the difference
            if (oldReport != null)
            {
                // The report goes beside the batch, so run1.bcp gives run1_Report.txt. The results
                // name is used only when the batch name is null.
                string reportBase = file ?? resultsFile;
                string fileName = reportBase.Substring(0, reportBase.LastIndexOf('.')) + "_Report.txt"; //Because we are testing, it's how it currently is
               
				byte[] byteBuffer;
				UnicodeEncoding encoding = new UnicodeEncoding();
				byteBuffer = encoding.GetBytes(resultswriter.ToString());

				// resultswriter holds a heading for every compared operation. The report is
				// therefore written whenever at least one operation had a target, not only when
				// differences were found.
				if (byteBuffer.Length > 0) // If there is a different
				{
					FileStream fileStream = new FileStream(fileName, FileMode.Create);
					fileStream.WriteByte(0xFF);
					fileStream.WriteByte(0xFE);

					fileStream.Write(byteBuffer, 0, byteBuffer.Length);

					fileStream.Flush();
					fileStream.Close();
				}
            }
		}
		#endregion

		#region SPCompare Specific

		/// <summary>
        /// Attempts to get the actual target node from the target parent
		/// based on the operation type and properties
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        private SPNode GetTargetNodeFromOperation(SPCopyListOperation operation)
        {
            // For a site copy, the target is the destination web itself, or its subweb named like
            // the source web when the copy created a new subsite.
            if (operation is SPCopySiteOperation)
            {
                SPCopySiteOperation siteOp = (SPCopySiteOperation)operation;
                SPWeb parent = (SPWeb)siteOp.DestinationContainer.Node;

                if (siteOp.CreateNewSubSite)
                    return parent.SubWebs[((SPWeb)siteOp.SourceNode.Node).Name];
                return parent;
            }

            // These two operation types return null, so RunAction skips them.
            if (operation is SPCopyRoleMembershipOperation)
                return null;

            if (operation is SPCopySelectedOperation)
                return null;

            // Any other operation is treated as a list copy, and the target is the destination
            // web's list with the source list's name. A node that is not an SPWeb or SPList makes
            // the cast throw, and RunAction does not catch that exception.
            SPWeb targetParent = (SPWeb)operation.DestinationContainer.Node;
            return targetParent.Lists[((SPList)operation.SourceNode.Node).Name];
        }



		#endregion
		#endregion
	}
}
