/*
 * Draws a model item as a rounded tile that is either collapsed to a small icon square or expanded
 * to a larger, mouse-resizable size. The tile subscribes to PropertyChanged on its target item and
 * on the model view. When the view's SelectedItem changes, ItemState is recomputed (Selected,
 * Highlight or None), and a changed state triggers a repaint. Painting first redraws the parent's
 * background under the tile, then draws the fill, the state outlines, the icon and optional info
 * text. Double-click toggles expansion, dragging the bottom-right corner resizes an expanded tile,
 * and a right-click opens a menu with a Help entry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.Model;


namespace Neurotec.ClusterConfigurator.Controls
{
	public class ControlBase : UserControl
	{
		/// <summary>
		/// Size to use while expanded; the Resize handler keeps it equal to Width and Height
		/// whenever the tile is expanded.
		/// </summary>
		protected Size _expandedSize;
		protected ModelItem _target;
		protected ModelView _modelView;
		protected bool _isExpanded = false;
		protected ItemState _state;

		protected bool _drawIconWhenExpanded = true;

		protected Image _icon;

		protected bool _drawIcon2;
		protected Image _icon2;

		protected bool _showInfoText = false;
		protected String _infoText = "";
		const int InfoTextOffsetX = 2;
		const int InfoTextOffsetY = 13;
		readonly Font _infoTextFont = new Font(FontFamily.GenericMonospace, 14, FontStyle.Bold);

		/// <summary>
		/// Drag state for corner resizing: the pointer position and control size at the start of
		/// the drag, and a flag that stays true until the left button is released.
		/// </summary>
		protected Point _mouseResizeStartPosition;
		protected Size _mouseResizeControlInitialSize;
		protected bool _mouseResizing;

		const int RectRoundRadius = 9;
		const int BorderSize = 2;

		private IContainer components;

		public ControlBase()
		{
			// CollapsedSize must be set before InitializeComponent: the designer's Size assignment
			// passes through SetBoundsCore, which clamps a collapsed tile to CollapsedSize, so
			// _expandedSize below starts at that collapsed size.
			MouseResizeEnabled = true;
			IsExpandable = true;
			CollapsedSize = new Size( 36, 36 );
			InitializeComponent();

			// With Opaque set, the framework skips background erasing; OnPaintBackground is empty
			// and OnPaint paints the parent's background itself.
			SetStyle( ControlStyles.SupportsTransparentBackColor, true );
			SetStyle( ControlStyles.Opaque, true );

			_expandedSize = Size;

			SelectOnClick = true;

			DoubleBuffered = true;
		}

		public Size CollapsedSize { get; protected set; }

		[Browsable( true )]
		public Size ExpandedSize
		{
			get
			{
				return _expandedSize;
			}
			set
			{
				_expandedSize = value;
				// The new expanded size is applied at once if the tile is expanded. A collapsed
				// tile stays at CollapsedSize.
				SetSize();
			}
		}

		[Browsable( true )]
		public bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
			set
			{
				Expand( value );
			}
		}

		[Browsable( false )]
		public ModelItem Target
		{
			get
			{
				return _target;
			}
			set
			{
				// Assigning the same item does nothing; a new item moves the PropertyChanged
				// subscription and recomputes ItemState.
				if( value != _target )
				{
					OnTargetChanging( _target, value );
				}
			}
		}
		
		[Browsable( false )]
		public ModelView ModelView
		{
			get
			{
				return _modelView;
			}
			set
			{
				// There is no equality check here; assigning the same view unsubscribes and
				// resubscribes, so the handler stays attached once.
				OnModelChanging( _modelView, value );
			}
		}

		public bool IsExpandable { get; set; }

		public bool DrawIconWhenExpanded
		{
			get
			{
				return _drawIconWhenExpanded;
			}
			set
			{
				_drawIconWhenExpanded = value;
				Invalidate();
			}
		}

		public ItemState ItemState
		{
			get
			{
				return _state;
			}
			set
			{
				if( _state != value )
				{
					_state = value;
					OnStateChanged();
				}
			}
		}

		public bool ShowInfoText
		{
			get
			{
				return _showInfoText;
			}
			set
			{
				_showInfoText = value;
				Invalidate();
			}
		}

		public string InfoText
		{
			get
			{
				return _infoText;
			}
			set
			{
				_infoText = value;
				Invalidate();
			}
		}

		public Boolean MouseResizeEnabled { get; set; }

		public Image Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
				Invalidate();
			}
		}

		public bool DrawIcon2
		{
			get
			{
				return _drawIcon2;
			}
			set
			{
				_drawIcon2 = value;
				Invalidate();
			}
		}

		public Image Icon2
		{
			get
			{
				return _icon2;
			}
			set
			{
				_icon2 = value;
				Invalidate();
			}
		}

		protected bool SelectOnClick { get; set; }

		/// <summary>
		/// Checks Machine, then Server, then Node, and returns the first one present; returns null
		/// for any other drag payload.
		/// </summary>
		protected virtual ModelItem TryGetDragData( IDataObject data )
		{
			if( data.GetDataPresent( typeof( Machine ) ) )
			{
				return (ModelItem)data.GetData( typeof( Machine ) );
			}
			else if( data.GetDataPresent( typeof( Server ) ) )
			{
				return (ModelItem)data.GetData( typeof( Server ) );
			}
			else if( data.GetDataPresent( typeof( Node ) ) )
			{
				return (ModelItem)data.GetData( typeof( Node ) );
			}
			return null;
		}

		protected virtual void OnModelChanging( ModelView oldModel, ModelView newModel )
		{
			if( oldModel != null )
			{
				oldModel.PropertyChanged -= OnModelPropertyChanged;
			}

			_modelView = newModel;

			if( newModel != null )
			{
				newModel.PropertyChanged += OnModelPropertyChanged;
			}
		}

		/// <summary>
		/// Only SelectedItem matters here. When the event is raised off the UI thread, UpdateState
		/// is queued onto the UI thread with BeginInvoke.
		/// </summary>
		protected virtual void OnModelPropertyChanged( Object sender, PropertyChangedEventArgs e )
		{
			switch( e.PropertyName )
			{
				case "SelectedItem":
					if( InvokeRequired )
					{
						BeginInvoke( new MethodInvoker( UpdateState ) );
					}
					else
					{
						UpdateState();
					}
					break;
				default:
					break;
			}
		}

		protected virtual void OnTargetChanging( ModelItem oldItem, ModelItem newItem )
		{
			if( oldItem != null )
			{
				oldItem.PropertyChanged -= OnTargetPropertyChanged;
			}

			_target = newItem;

			if( newItem != null )
			{
				newItem.PropertyChanged += OnTargetPropertyChanged;
			}

			// UpdateState reads _modelView, so ModelView has to be assigned before a Target;
			// Dispose clears Target before ModelView for the same reason.
			UpdateState();
		}

		protected virtual void OnTargetPropertyChanged( Object sender, PropertyChangedEventArgs e )
		{
		}

		/// <summary>
		/// While collapsed, any requested width and height are replaced by CollapsedSize, so
		/// layout, designer or user resizing cannot enlarge a collapsed tile; the position is still
		/// applied.
		/// </summary>
		protected override void SetBoundsCore( int x, int y, int width, int height, BoundsSpecified specified )
		{
			if( _isExpanded )
			{
				base.SetBoundsCore( x, y, width, height, specified );
			}
			else
			{
				base.SetBoundsCore( x, y, CollapsedSize.Width, CollapsedSize.Height, specified );
			}
		}

		protected virtual void OnGotFocus()
		{
		}

		protected virtual void OnStateChanged()
		{
			Invalidate();
		}

		/// <summary>
		/// Holds an expansion flag and a size; the one-argument constructor leaves ExpandedSize as
		/// an empty (0,0) size.
		/// </summary>
		protected class ControlBaseState
		{
			public Size ExpandedSize { get; private set; }
			public bool IsExpanded { get; private set; }

			public ControlBaseState( bool isExpanded, Size expandedSize )
			{
				IsExpanded = isExpanded;
				ExpandedSize = expandedSize;
			}

			public ControlBaseState( bool isExpanded )
			{
				IsExpanded = isExpanded;
			}
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );
			PaintParentBackground( e );

			// Inset by BorderSize on every side, plus one pixel on the right and bottom edges; a
			// 36x36 tile gives (2,2,31,31).
			Rectangle innerRect = new Rectangle( BorderSize, BorderSize, ( Width - BorderSize - BorderSize - 1 ), ( Height - BorderSize - BorderSize - 1 ) );
			GraphicsPath innerRectPath = CreateRoundedRectPath( innerRect );

			Rectangle outerRect = new Rectangle( 0, 0, Width - 1, Height - 1 );
			GraphicsPath outerRectPath = CreateRoundedRectPath( outerRect );

			using( var backColorBrush = new SolidBrush( BackColor ) )
			{
				e.Graphics.FillPath( backColorBrush, innerRectPath );
			}
			if( ItemState == ItemState.Highlight )
			{
				using( var highlightPen = new Pen( Color.SkyBlue, 4 ) )
				{
					e.Graphics.DrawPath( highlightPen, innerRectPath );
				}
			}

			// Warning and Error share the same red outline.
			if( ItemState == ItemState.Warning || ItemState == ItemState.Error )
			{
				using( var errorPen = new Pen( Color.Red, 4 ) )
				{
					e.Graphics.DrawPath( errorPen, innerRectPath );
				}
			}

			// Icons are always drawn when collapsed, and when expanded only if
			// DrawIconWhenExpanded is set. DrawIcon2 selects Icon2 over Icon; if the chosen image
			// is null, nothing is drawn and there is no fallback to the other icon.
			if( !_isExpanded || _drawIconWhenExpanded )
			{
				if( _drawIcon2 )
				{
					if( _icon2 != null )
					{
						// Square of the smaller collapsed side minus both borders, drawn at (2,2):
						// a 36x36 collapsed size gives a 32x32 icon, which also sits at the
						// top-left of an expanded tile.
						var imageSize = Math.Min( CollapsedSize.Width, CollapsedSize.Height ) - BorderSize - BorderSize;
						e.Graphics.DrawImage( _icon2, BorderSize, BorderSize, imageSize, imageSize );
					}
				}
				else
				{
					if( _icon != null )
					{
						var imageSize = Math.Min( CollapsedSize.Width, CollapsedSize.Height ) - BorderSize - BorderSize;
						e.Graphics.DrawImage( _icon, BorderSize, BorderSize, imageSize, imageSize );
					}
				}
			}
			if( _isExpanded )
			{
				//Drawing border
				if( ItemState != ItemState.Highlight )
				{
					using( var borderPen = new Pen( Color.Gray ) )
					{
						e.Graphics.DrawPath( borderPen, innerRectPath );
					}
				}
			}
			// The selection outline uses the outer path, just inside the control's edge and
			// outside the inner outlines.
			if( ItemState == ItemState.Selected )
			{
				using( var selectedPen = new Pen( Color.DarkBlue, 1 ) )
				{
					e.Graphics.DrawPath( selectedPen, outerRectPath );
				}
			}

			if( _showInfoText )
			{
				using( var brush = new SolidBrush( Color.Black ) )
				{
					e.Graphics.DrawString( _infoText, _infoTextFont, brush, InfoTextOffsetX, InfoTextOffsetY );
				}
			}
			innerRectPath.Dispose();
			outerRectPath.Dispose();
		}

		protected override void OnPaintBackground( PaintEventArgs e )
		{
		}

		/// <summary>
		/// Help is appended to whatever items the menu already has, so derived classes can add
		/// their own entries before calling this.
		/// </summary>
		protected virtual void ShowContextMenu( ContextMenuStrip menu, Point point )
		{
			menu.Items.Add( "Help" );
			menu.ItemClicked += MenuItemClicked;
			menu.Show( point );
		}

		/// <summary>
		/// _isExpanded is set before SetSize because SetBoundsCore reads it to decide whether to
		/// clamp. An expanded tile is brought to the front so it overlaps its siblings.
		/// </summary>
		protected void Expand( bool expand )
		{
			_isExpanded = expand;

			if( _isExpanded )
			{
				BringToFront();
			}

			SetSize();

			Invalidate();
		}

		protected virtual void UpdateState()
		{
			// Selected takes precedence over Highlight. An item that is neither selected nor
			// connected falls back to None, which also replaces any Warning or Error state. The
			// setter repaints only when the state actually changes.
			var selected = ( _modelView.SelectedItem == Target );
			var newState = ItemState.None;

			if( selected )
			{
				newState = ItemState.Selected;
			}

			if( !selected && _modelView.IsConnected( _modelView.SelectedItem, Target ) )
			{
				newState = ItemState.Highlight;
			}

			ItemState = newState;
		}

		private void SetSize()
		{
			ClientSize = _isExpanded ? _expandedSize : new Size( CollapsedSize.Width, CollapsedSize.Height );
		}

		private void ToggleExpand()
		{
			if( IsExpandable )
			{
				Expand( !_isExpanded );
			}
		}

		/// <summary>
		/// Builds a clockwise closed figure with corner arcs of diameter 18. GraphicsPath joins
		/// consecutive segments with connecting lines, which closes the small gaps between line
		/// ends and arc starts.
		/// </summary>
		private GraphicsPath CreateRoundedRectPath( Rectangle rect )
		{
			var path = new GraphicsPath();
			path.StartFigure();
			path.AddLine( rect.Left + RectRoundRadius, rect.Top, rect.Right - RectRoundRadius, rect.Top );
			path.AddArc( rect.Right - 1 - ( RectRoundRadius * 2 ), rect.Top, RectRoundRadius * 2, RectRoundRadius * 2, 270, 90 );
			path.AddLine( rect.Right - 1, rect.Top + RectRoundRadius, rect.Right - 1, rect.Bottom - RectRoundRadius );
			path.AddArc( rect.Right - 1 - ( RectRoundRadius * 2 ), rect.Bottom - 1 - ( RectRoundRadius * 2 ), RectRoundRadius * 2, RectRoundRadius * 2, 0, 90 );
			path.AddLine( rect.Left + RectRoundRadius, rect.Bottom - 1, rect.Right - RectRoundRadius, rect.Bottom - 1 );
			path.AddArc( rect.Left, rect.Bottom - 1 - ( RectRoundRadius * 2 ), RectRoundRadius * 2, RectRoundRadius * 2, 90, 90 );
			path.AddLine( rect.Left, rect.Top + RectRoundRadius, rect.Left, rect.Bottom - RectRoundRadius );
			path.AddArc( rect.Left, rect.Top, RectRoundRadius * 2, RectRoundRadius * 2, 180, 90 );
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Clearing Target and ModelView removes both PropertyChanged handlers, so the model no
		/// longer references this control.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			Target = null;
			ModelView = null;
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void ControlBaseLoad( Object sender, EventArgs e )
		{
			SetSize();
		}

		private void ControlBaseDoubleClick( object sender, EventArgs e )
		{
			ToggleExpand();
		}

		/// <summary>
		/// Records the size only while expanded, so the next expand restores it; collapsed sizes
		/// are clamped anyway.
		/// </summary>
		private void ControlBaseResize( object sender, EventArgs e )
		{
			if( _isExpanded )
			{
				_expandedSize = new Size( Width, Height );
				Invalidate();
			}
		}

		/// <summary>
		/// The hot zone is the bottom-right 10x10 client pixels. Once a drag has started,
		/// _mouseResizing keeps it active outside the zone, and Capture keeps move events arriving
		/// when the pointer leaves the control. The first move with the left button down only
		/// records the start; later moves apply the offset, e.g. size 163x161 with the drag going
		/// from (150,150) to (170,160) becomes 183x171. A collapsed tile leaves the cursor
		/// unchanged inside the zone.
		/// </summary>
		private void MouseResize( Point mousePos, MouseButtons buttons )
		{
			if( !MouseResizeEnabled )
				return;

			if( _mouseResizing || mousePos.X <= ClientSize.Width && mousePos.X >= ClientSize.Width - 10 && mousePos.Y <= ClientSize.Height && mousePos.Y >= ClientSize.Height - 10 )
			{
				if( _isExpanded )
				{
					Cursor = Cursors.SizeNWSE;
					if( ( buttons & MouseButtons.Left ) == MouseButtons.Left )
					{
						if( _mouseResizing )
						{
							Size = new Size(
								 _mouseResizeControlInitialSize.Width + ( mousePos.X - _mouseResizeStartPosition.X ),
								 _mouseResizeControlInitialSize.Height + ( mousePos.Y - _mouseResizeStartPosition.Y )
							 );
						}
						else
						{
							Capture = true;
							_mouseResizing = true;
							_mouseResizeControlInitialSize = Size;
							_mouseResizeStartPosition = mousePos;
						}
					}
					else
					{
						Capture = false;
						_mouseResizing = false;
					}
				}
			}
			else
			{
				Cursor = Cursors.Arrow;
			}
		}

		private void ControlBaseMouseLeave( object sender, EventArgs e )
		{
			Cursor = Cursors.Arrow;
		}

		private void ControlBaseMouseMove( object sender, MouseEventArgs e )
		{
			MouseResize( e.Location, e.Button );
		}

		/// <summary>
		/// Shifts the origin by this control's location so the parent paints its background and
		/// content in its own coordinates, clipped to the area this control covers; the finally
		/// block restores the origin. Without a parent, the area is filled with the system control
		/// color.
		/// </summary>
		private void PaintParentBackground( PaintEventArgs e )
		{
			// If control has Parent
			if( Parent != null )
			{
				// Then request it to repaint the background that was under this user control
				Rectangle thisArea = new Rectangle( Left, Top, Width, Height );
				e.Graphics.TranslateTransform( -thisArea.X, -thisArea.Y );
				try
				{
					using( PaintEventArgs pea = new PaintEventArgs( e.Graphics, thisArea ) )
					{
						pea.Graphics.SetClip( thisArea );
						InvokePaintBackground( Parent, pea );
						InvokePaint( Parent, pea );
					}
				}
				finally
				{
					e.Graphics.TranslateTransform( thisArea.X, thisArea.Y );
				}
			}
			else
			{
				e.Graphics.FillRectangle( SystemBrushes.Control, ClientRectangle );
			}
		}

		private void MenuItemClicked( object sender, ToolStripItemClickedEventArgs e )
		{
			// The menu is hidden before the information box opens, so the box is not covered by
			// it.
			if( e.ClickedItem.Text == "Help" )
			{
				var menu = sender as ContextMenuStrip;
				if( menu != null )
				{
					menu.Hide();
				}
				Utilities.ShowInformation( e.ClickedItem.Owner, GetHelpDescription() );
			}
		}

		private void ControlBaseMouseDown( object sender, MouseEventArgs e )
		{
			// Any mouse button selects the tile. ItemState is set to Selected even when
			// SelectOnClick is false; when it is true, the model assignment may also raise
			// SelectedItem and re-run UpdateState.
			if( SelectOnClick )
			{
				_modelView.SelectedItem = Target;
			}
			ItemState = ItemState.Selected;
			if( e.Button == MouseButtons.Right )
			{
				// A new ContextMenuStrip is created on every right-click and shown at the click's
				// screen position.
				ShowContextMenu( new ContextMenuStrip(), PointToScreen( e.Location ) );
			}
			Invalidate();
		}
		/// <summary>
		/// Raised by the F1 key; it shows the same text as the menu's Help entry.
		/// </summary>
		private void ControlBaseHelpRequested( object sender, HelpEventArgs hlpevent )
		{
			Utilities.ShowInformation( this, GetHelpDescription() );
		}

		/// <summary>
		/// Derived tiles override this to supply the help text.
		/// </summary>
		public virtual string GetHelpDescription()
		{
			return "No description available.";
		}

		/// <summary>
		/// The base tile saves nothing and returns null; LoadState likewise ignores its argument.
		/// </summary>
		public virtual Object SaveState()
		{
			return null;
		}

		public virtual void LoadState( Object state )
		{
		}




		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ControlBase
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "ControlBase";
			this.Size = new System.Drawing.Size( 163, 161 );
			this.Load += new System.EventHandler( this.ControlBaseLoad );
			this.DoubleClick += new System.EventHandler( this.ControlBaseDoubleClick );
			this.MouseLeave += new System.EventHandler( this.ControlBaseMouseLeave );
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler( this.ControlBaseHelpRequested );
			this.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ControlBaseMouseMove );
			this.MouseDown += new System.Windows.Forms.MouseEventHandler( this.ControlBaseMouseDown );
			this.Resize += new System.EventHandler( this.ControlBaseResize );
			this.ResumeLayout( false );
		}
	}
}
