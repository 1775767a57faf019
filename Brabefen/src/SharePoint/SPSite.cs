using System;
using Brabefen.SharePoint.Service;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// The top web of a site collection. It knows the server's version and whether the extensions
	/// service runs on the server's machine.
	/// </summary>
	public partial class SPSite : SPWeb
	{
		private string m_sSharePointVersion;
		private bool m_bExtensionsChecked;
		private bool m_bExtensionsRunning;
		private string m_sExtensionsVersion;

		/// <summary>The site collection at the context's address, at the top of a tree.</summary>
		public SPSite( SiteContext context ) : base( context )
		{
			SPLocation.AddRoot( this );
		}

		/// <summary>A site collection of a server.</summary>
		internal SPSite( SPNode parent, string sUrl ) : base( parent, sUrl )
		{
		}

		public override SPNodeType Type
		{
			get { return SPNodeType.SPSite; }
		}

		/// <summary>
		/// The server's version as it reports it (FrontPage RPC "server version"), e.g. "12.0.0.4518";
		/// null while the server cannot be asked.
		/// </summary>
		public string SharePointVersion
		{
			get
			{
				if ( m_sSharePointVersion == null )
				{
					try
					{
						m_sSharePointVersion = RPC.FrontPageRPC.ServerVersion( SiteContext );
					}
					catch ( Exception )
					{
						return null;
					}
				}
				return m_sSharePointVersion;
			}
		}

		/// <summary>Whether the extensions service answers on the server's machine (asked once, see CheckSPExtensionsService).</summary>
		public bool SPExtensionsServiceRunning
		{
			get
			{
				if ( !m_bExtensionsChecked ) CheckSPExtensionsService();
				return m_bExtensionsRunning;
			}
		}

		/// <summary>The version the extensions service reports, "Unknown" when it does not answer.</summary>
		public string SPExtensionsServiceVersion
		{
			get
			{
				if ( !m_bExtensionsChecked ) CheckSPExtensionsService();
				return m_sExtensionsVersion;
			}
		}

		/// <summary>Asks the extensions service of SiteContext.Machine for its version.</summary>
		public bool CheckSPExtensionsService()
		{
			m_bExtensionsChecked = true;
			try
			{
				m_sExtensionsVersion = MLSharePointServiceProxy.GetService( SiteContext.Machine ).GetServiceVersion();
			}
			catch ( Exception )
			{
				m_sExtensionsVersion = "Unknown";
			}
			m_bExtensionsRunning = m_sExtensionsVersion != "Unknown";
			return m_bExtensionsRunning;
		}
	}
}
