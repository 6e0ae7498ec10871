/*
 * Base for pane view models: holds a title and a content id that notify bindings only when they
 * change, and that are left out of XML serialization.
 */
using System;
using Common.ViewModel;

using System.Xml.Serialization;
namespace PixelTuner.ViewModel
{
	/// <summary> Tool/Document基底クラスです</summary>
	public class PaneViewModel : ViewModelBase
	{
		public PaneViewModel()
		{
		}

		private string _title = null;
		[XmlIgnore]
		public string Title
		{
			get { return _title; }
			set
			{
				if( _title != value )
				{
					_title = value;
					RaisePropertyChanged( "Title" );
				}
			}
		}

		/// <summary>
		/// Gives no icon unless a subclass overrides it.
		/// </summary>
		public virtual Uri IconSource
		{
			get { return null; }
		}

		private string _contentId;
		[XmlIgnore]
		public string ContentId
		{
			get { return _contentId; }
			set
			{
				if( _contentId != value )
				{
					_contentId = value;
					RaisePropertyChanged( "ContentId" );
				}
			}
		}
	}
}
