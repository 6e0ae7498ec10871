/*
 * Tool pane base. The name is fixed at construction and also seeds the title, which may change
 * later; visibility notifies only on a change.
 */
namespace PixelTuner.ViewModel
{
	/// <summary>Tool基底クラスです。</summary>
	public class ToolViewModel : PaneViewModel
	{
		public ToolViewModel( string name )
		{
			Name = name;
			Title = name;
		}

		public string Name { get; private set; }

		private bool _isVisible;
		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				if( _isVisible != value )
				{
					_isVisible = value;
					RaisePropertyChanged( "IsVisible" );
				}
			}
		}
	}
}
