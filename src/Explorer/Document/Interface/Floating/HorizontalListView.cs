/*
 * Lays out the items of a list data source side by side inside one GUI group. For each item,
 * Render publishes the list and the item to scripts as listView and item and runs the optional
 * preItemRender script. It then renders the spacer template (from the second item on) and the item
 * template, each in its own group at the running x position. If no item was rendered, the nothing
 * template is drawn instead. The three templates are ElementContainers, and temporaryWidth
 * switches the width they see.
 */
using System;
using System.Collections;
using UnityEngine;
using EcmaScript;
using Xml = Common.Xml;

namespace Explorer.Document.Interface.Floating
{
    /// <summary>
    ///     Takes a ListDataSourceDescription and displays it as a horizontal list.
    /// </summary>
    public class HorizontalListView : FloatingContentElement
	{
		public Data.ListDataSourceDescription dataSourceDescription = null;
		
		/// <summary>
		/// 0 means no limit; any positive value stops rendering after that many items.
		/// </summary>
		[ExposedMember] public Int32 itemLimit = 0;
		[ExposedMember] public Single spacerWidth = 0f;
		[ExposedMember] public Single nothingWidth = 0f;
		[ExposedMember] public String preItemRenderScriptId = String.Empty;
		/// <summary>
		/// When false, every item, spacer and placeholder is drawn at x 0, and lastTotalWidth stays
		/// 0.
		/// </summary>
		[ExposedMember] public Boolean doAdvanceItems = true;
		[ExposedMember] public Single itemWidth = 16f;
		
		[ExposedMember] public override System.Object dataSource
		{
			get
			{
				return dataSourceDescription;
			}
		}
		
		/// <summary>
		/// Total x extent reached by the last Render; for example, three items 16 wide with spacers
		/// 4 wide give 16+4+16+4+16 = 56.
		/// </summary>
		private Single _lastTotalWidth = 0f;
		/// <summary>
		/// Running x offset during Render; it is reset to 0 at the start and end, so outside Render
		/// it reads 0.
		/// </summary>
		private Single _currentItemPosition = 0f;
		private Int32 _currentItemIndex = 0;

		[ExposedMember] public Single lastTotalWidth
		{
			get
			{
				return _lastTotalWidth;
			}
		}
		
		[ExposedMember] public Single currentItemPosition
		{
			get
			{
				return _currentItemPosition;
			}
		}
		
		[ExposedMember] public Single currentItemIndex
		{
			get
			{
				return _currentItemIndex;
			}
		}
		
		/// <summary>
		/// Built from the running position, which during preItemRender does not yet include the
		/// current item's spacer.
		/// </summary>
		[ExposedMember] public Rect currentItemRect
		{
			get
			{
				return new Rect
				{
					x = _currentItemPosition,
					y = 0,
					width = itemWidth,
					height = height
				};
			}
		}

		/// <summary>
		/// Calling Skip before an item is drawn (for example from preItemRender) leaves that one
		/// item out; the flag clears after a single skip. A skipped item does not advance
		/// itemIndex, so it counts neither toward itemLimit nor toward spacers.
		/// </summary>
		private Boolean _doSkip = false;
		[ExposedFunction] public void Skip()
		{
			_doSkip = true;
		}

        protected ElementContainer _itemContainerComponent = null;
        protected ElementContainer _spacerContainerComponent = null;
        protected ElementContainer _nothingContainerComponent = null;

		/// <summary>
		///		This member allows us to supress the width variable and
		///		keep track of the current used width of item/spacer/nothing container elements.
		///		Otherwise we get a jump in width "memory" whenever these containers 
		///		change the width value.
		/// </summary>
		private Single temporaryWidth = 0;

		/// <summary>
		/// Reads return the width of the template now rendering, so templates can size themselves
		/// to their slot; writes still go to the element's own width.
		/// </summary>
		[ExposedMember] public override Single width
		{
			get
			{
				return temporaryWidth;
			}
			set
			{
				base.width = value;
			}
		}

        public ElementContainer itemContainerComponent
        {
            get
            {
                return _itemContainerComponent;
            }
        }

        public ElementContainer spacerContainerComponent
        {
            get
            {
                return _spacerContainerComponent;
            }
        }

        public ElementContainer nothingContainerComponent
        {
            get
            {
                return _nothingContainerComponent;
            }
        }

        public HorizontalListView(String id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
		{
            // Each template container belongs to this list and is filled from the matching child
            // element in Parse.
            _itemContainerComponent = new ElementContainer(this);
            _spacerContainerComponent = new ElementContainer(this);
            _nothingContainerComponent = new ElementContainer(this);
		}
		
		public static HorizontalListView Parse(Xml.XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			String listViewId = Xml.XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			HorizontalListView listViewInstance = new HorizontalListView(listViewId, parentDocument, parentElement);
			listViewInstance.Parse(rootElem);
			
			if(listViewId != String.Empty)
			{
				parentDocument.AddToDocument(listViewInstance);
			}
			
			return listViewInstance;
		}

        public override void Parse(Xml.XmlElement rootElem)
        {
            if (rootElem != null)
            {
				itemLimit = Xml.XmlParser.ParseIntAttribute("itemLimit", rootElem, itemLimit);

				// The data child is optional; without it, Render draws only the nothing template.
				if(rootElem.HasElem("data"))
				{
					dataSourceDescription = Data.ListDataSourceDescription.Parse(rootElem.GetFirstElem("data"), _parentDocument);
				}
				
                preItemRenderScriptId = Parser.ParseEvent("preItemRender", rootElem, _parentDocument, String.Empty);
				
				doAdvanceItems = Xml.XmlParser.ParseBoolAttribute("doAdvanceItems", rootElem, doAdvanceItems);

				// Data elements
				
				if(rootElem.HasElem("item"))
				{
					// Slot widths come from the width attribute of the first item, spacer and
					// nothing children; the defaults are 16, 0 and 0.
					itemWidth = Xml.XmlParser.ParseFloatAttribute("width", rootElem.GetFirstElem("item"), itemWidth);
				}
				
				if(rootElem.HasElem("spacer"))
				{
					spacerWidth = Xml.XmlParser.ParseFloatAttribute("width", rootElem.GetFirstElem("spacer"), spacerWidth);
				}
				
				if(rootElem.HasElem("nothing"))
				{
					nothingWidth = Xml.XmlParser.ParseFloatAttribute("width", rootElem.GetFirstElem("nothing"), nothingWidth);
				}
				
                // Only the first item, spacer and nothing child each becomes a template; every
                // list item reuses the same template elements.
                _itemContainerComponent.Parse(rootElem.GetFirstElem("item"), Parser.ParseFloatingElement);
                _spacerContainerComponent.Parse(rootElem.GetFirstElem("spacer"), Parser.ParseFloatingElement);
                _nothingContainerComponent.Parse(rootElem.GetFirstElem("nothing"), Parser.ParseFloatingElement);

                base.Parse(rootElem);
            }
		}

        public override void Update()
        {
			base.Update();
			// Resets temporaryWidth to the real width after each update, so between renders the
			// width reads as the element's own.
			temporaryWidth = base.width;
		}

        public override void Render()
        {
			if(_isEnabled)
			{
				SetColor();
				
				if(style == null)
				{
		        	GUI.BeginGroup(_rectComponent.rect, _contentComponent.content);
			    }
				else
			    {
		        	GUI.BeginGroup(_rectComponent.rect, _contentComponent.content, style);
			    }

                InterfaceManager.Get().PushOffset(_rectComponent.rectOrigin);

				Single currentItemHeight = _rectComponent.height;
				
				_currentItemPosition = 0;

				Boolean emptyList = true;

                // The data source is fetched again on every Render, so changes in the data show on
                // the next frame.
                IEnumerable whichSource = dataSourceDescription != null ? dataSourceDescription.GetDataSource() : null;

				// Scripts run during this Render can reach the list as listView until it is
				// removed near the end.
				Helper.AddNotSoLocalVariable("listView", this);	
				
                if (whichSource != null)
                {
                    Int32 itemIndex = 0;

                    foreach (System.Object listItem in whichSource)
                    {
						_currentItemIndex = itemIndex;
						
						Helper.AddNotSoLocalVariable("item", listItem);	
					
						if(preItemRenderScriptId != String.Empty)
						{
						    Helper.ExecuteScriptWithVariable(preItemRenderScriptId, _parentDocument, "element", this);
						}
						
						if(_doSkip)
						{
							_doSkip = false;
						}
						else
						{
							// Spacers go only between rendered items, never before the first.
							if(itemIndex > 0)
							{
						        // The position advances before the spacer's contents update and
						        // render, so a template reading currentItemPosition already sees
						        // the start of the next slot.
						        GUI.BeginGroup(new Rect(_currentItemPosition, 0, spacerWidth, currentItemHeight));
						        InterfaceManager.Get().PushOffset(new Vector2(_currentItemPosition, 0));
						
								if(doAdvanceItems)
								{
									_currentItemPosition += spacerWidth;
								}
								
								temporaryWidth = spacerWidth;
								
								_spacerContainerComponent.UpdateAll();
								_spacerContainerComponent.RenderAll();
						
								InterfaceManager.Get().PopOffset();
						        GUI.EndGroup();
							}
						
						    GUI.BeginGroup(new Rect(_currentItemPosition, 0, itemWidth, currentItemHeight));
						    InterfaceManager.Get().PushOffset(new Vector2(_currentItemPosition, 0));
						
							if(doAdvanceItems)
							{
								_currentItemPosition += itemWidth;
							}
							
							temporaryWidth = itemWidth;
							
							_itemContainerComponent.UpdateAll();
							_itemContainerComponent.RenderAll();
						
							InterfaceManager.Get().PopOffset();
						    GUI.EndGroup();
							
							Helper.RemoveNotSoLocalVariable("item");
							
							emptyList = false;
						
						    itemIndex++;
							
							// Example: with itemLimit 3, the loop stops after the third rendered
							// item; with itemLimit 0, the second condition is false and every item
							// renders.
							if(itemIndex >= itemLimit && itemLimit > 0)
							{
								break;
							}
						}
                    }
                }
				
				// Restores the element's own width once the item loop ends.
				temporaryWidth = base.width;

                // emptyList stays true if the source is null or empty, or if every item was
                // skipped.
                if (emptyList)
                {
			        GUI.BeginGroup(new Rect(_currentItemPosition, 0, nothingWidth, currentItemHeight));
			        InterfaceManager.Get().PushOffset(new Vector2(_currentItemPosition, 0));

					if(doAdvanceItems)
					{
						_currentItemPosition += nothingWidth;
					}

					temporaryWidth = nothingWidth;
					
					_nothingContainerComponent.UpdateAll();
					_nothingContainerComponent.RenderAll();

					InterfaceManager.Get().PopOffset();
			        GUI.EndGroup();
				}

				Helper.RemoveNotSoLocalVariable("listView");	

				InterfaceManager.Get().PopOffset();
		        GUI.EndGroup();
				
				// Saved before the reset so scripts can size surrounding elements from the width
				// used this frame.
				_lastTotalWidth = _currentItemPosition;
				_currentItemPosition = 0;
			}
        }

        protected override void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
				if(disposing)
				{
					// On explicit disposal, the data source description is released before the
					// base class finishes.
					if(dataSourceDescription != null)
					{
						dataSourceDescription.Dispose();
					}
				}
            }

            base.Dispose(disposing);
        }
    }
}
