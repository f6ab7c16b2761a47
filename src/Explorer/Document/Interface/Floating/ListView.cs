/*
 * Stacks the items of a list data source top to bottom inside one GUI group. For each item, Render
 * publishes the list and the item to scripts and runs the optional preItemRender script. It then
 * renders the spacer template (from the second item on) and the item template at the running y
 * position. If no item was rendered, the nothing template is drawn. The itemName suffix gives
 * nested lists distinct variable names, and temporaryHeight switches the height each template sees
 * while it renders.
 */
using System;
using System.Collections;
using UnityEngine;
using EcmaScript;
using Xml = Common.Xml;

namespace Explorer.Document.Interface.Floating
{
    /// <summary>
    ///     Takes a ListDataSourceDescription and displays it as a vertical list.
    /// </summary>
    public class ListView : FloatingContentElement
	{
		public Data.ListDataSourceDescription dataSourceDescription = null;
		
		/// <summary>
		/// 0 means no limit; any positive value stops rendering after that many items.
		/// </summary>
		[ExposedMember] public Int32 itemLimit = 0;
		/// <summary>
		/// Suffix for the script variable names: with itemName "Row", the item is published as
		/// itemRow and the list as listViewRow; null gives plain item and listView.
		/// </summary>
		[ExposedMember] public String itemName = null;
		[ExposedMember] public Single spacerHeight = 0f;
		[ExposedMember] public Single nothingHeight = 0f;
		[ExposedMember] public String preItemRenderScriptId = String.Empty;
		/// <summary>
		/// When false, every slot is drawn at y 0, and lastTotalHeight stays 0.
		/// </summary>
		[ExposedMember] public Boolean doAdvanceItems = true;
		[ExposedMember] public Single itemHeight = 16f;
		/// <summary>
		/// When false, each item renders in a fixed group at the list's origin instead of a group
		/// at the running y, and no offset is pushed for it.
		/// </summary>
		[ExposedMember] public Boolean doCreateEncapsulatingGroup = true;
		
		[ExposedMember] public override System.Object dataSource
		{
			get
			{
				return dataSourceDescription;
			}
		}
		
		/// <summary>
		/// Height reached by the last Render; for example, two items 16 high with an 8 high spacer
		/// give 16+8+16 = 40.
		/// </summary>
		private Single _lastTotalHeight = 0f;
		private Single _currentItemPosition = 0f;
		private Int32 _currentItemIndex = 0;

		[ExposedMember] public Single lastTotalHeight
		{
			get
			{
				return _lastTotalHeight;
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
		/// Uses the list's width and the item template height, placed at the running y, which
		/// during preItemRender does not yet include this item's spacer.
		/// </summary>
		[ExposedMember] public Rect currentItemRect
		{
			get
			{
				return new Rect
				{
					x = 0f,
					y = _currentItemPosition,
					width = width,
					height = itemHeight
				};
			}
		}

		private Boolean _doSkip = false;
		/// <summary>
		/// Calling Skip before an item is drawn leaves that one item out, and the flag clears after
		/// one skip. A skipped item does not advance itemIndex, add a spacer or clear emptyList.
		/// </summary>
		[ExposedFunction] public void Skip()
		{
			_doSkip = true;
		}

        protected ElementContainer _itemContainerComponent = null;
        protected ElementContainer _spacerContainerComponent = null;
        protected ElementContainer _nothingContainerComponent = null;

		/// <summary>
		///		This member allows us to supress the height variable and
		///		keep track of the current used height of item/spacer/nothing container elements.
		///		Otherwise we get a jump in height "memory" whenever these containers 
		///		change the height value.
		/// </summary>
		private Single temporaryHeight = 0;

		/// <summary>
		/// Reads return the height of the template now rendering, so templates can fill their slot;
		/// writes still go to the element's own height.
		/// </summary>
		[ExposedMember] public override Single height
		{
			get
			{
				return temporaryHeight;
			}
			set
			{
				base.height = value;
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

        public ListView(String id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement)
		{
            _itemContainerComponent = new ElementContainer(this);
            _spacerContainerComponent = new ElementContainer(this);
            _nothingContainerComponent = new ElementContainer(this);
		}
		
		public static ListView Parse(Xml.XmlElement rootElem, Document parentDocument, Element parentElement)
		{
			String listViewId = Xml.XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
			ListView listViewInstance = new ListView(listViewId, parentDocument, parentElement);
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
				itemName = Xml.XmlParser.ParseStringAttribute("itemName", rootElem, itemName);

				if(rootElem.HasElem("data"))
				{
					// The data child is optional; without it, only the nothing template is drawn.
					dataSourceDescription = Data.ListDataSourceDescription.Parse(rootElem.GetFirstElem("data"), _parentDocument);
				}
				
                preItemRenderScriptId = Parser.ParseEvent("preItemRender", rootElem, _parentDocument, String.Empty);
				
				doAdvanceItems = Xml.XmlParser.ParseBoolAttribute("doAdvanceItems", rootElem, doAdvanceItems);

				// Data elements
				
				if(rootElem.HasElem("item"))
				{
					// Slot heights come from the height attribute of the first item, spacer and
					// nothing children; the defaults are 16, 0 and 0.
					itemHeight = Xml.XmlParser.ParseFloatAttribute("height", rootElem.GetFirstElem("item"), itemHeight);
				}
				
				if(rootElem.HasElem("spacer"))
				{
					spacerHeight = Xml.XmlParser.ParseFloatAttribute("height", rootElem.GetFirstElem("spacer"), spacerHeight);
				}
				
				if(rootElem.HasElem("nothing"))
				{
					nothingHeight = Xml.XmlParser.ParseFloatAttribute("height", rootElem.GetFirstElem("nothing"), nothingHeight);
				}
				
                _itemContainerComponent.Parse(rootElem.GetFirstElem("item"), Parser.ParseFloatingElement);
                _spacerContainerComponent.Parse(rootElem.GetFirstElem("spacer"), Parser.ParseFloatingElement);
                _nothingContainerComponent.Parse(rootElem.GetFirstElem("nothing"), Parser.ParseFloatingElement);

                base.Parse(rootElem);
            }
		}

        public override void Update()
        {
			base.Update();
			// Resets temporaryHeight to the real height after each update, so between renders the
			// height reads as the element's own.
			temporaryHeight = base.height;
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

				Single currentItemWidth = _rectComponent.width;
				
				_currentItemPosition = 0;

				Boolean emptyList = true;

                IEnumerable whichSource = dataSourceDescription != null ? dataSourceDescription.GetDataSource() : null;

				// Published before the loop so preItemRender and every template can reach this
				// list during this Render.
				Helper.AddNotSoLocalVariable("listView" + (itemName ?? String.Empty), this);	
				
                if (whichSource != null)
                {
                    Int32 itemIndex = 0;

                    foreach (System.Object listItem in whichSource)
                    {
						_currentItemIndex = itemIndex;
						
						Helper.AddNotSoLocalVariable("item" + (itemName ?? String.Empty), listItem);	
					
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
							if(itemIndex > 0)
							{
						        // The position advances before the spacer's contents render, so
						        // templates reading currentItemPosition already see the start of
						        // the next slot.
						        GUI.BeginGroup(new Rect(0, _currentItemPosition, currentItemWidth, spacerHeight));
						        InterfaceManager.Get().PushOffset(new Vector2(0, _currentItemPosition));
						
								if(doAdvanceItems)
								{
									_currentItemPosition += spacerHeight;
								}
								
								temporaryHeight = spacerHeight;
								
								_spacerContainerComponent.UpdateAll();
								_spacerContainerComponent.RenderAll();
						
								InterfaceManager.Get().PopOffset();
						        GUI.EndGroup();
							}

							if (doCreateEncapsulatingGroup)
							{
								GUI.BeginGroup(new Rect(0, _currentItemPosition, currentItemWidth, itemHeight));
								InterfaceManager.Get().PushOffset(new Vector2(0, _currentItemPosition));
							}
							else
							{
								GUI.BeginGroup(new Rect(0, 0, 240, 40));
							}
						
							if(doAdvanceItems)
							{
								_currentItemPosition += itemHeight;
							}
							
							temporaryHeight = itemHeight;
							
							_itemContainerComponent.UpdateAll();
							_itemContainerComponent.RenderAll();
						
							// The offset is popped only when it was pushed, which keeps the offset
							// stack balanced in both modes.
							if (doCreateEncapsulatingGroup)
							{
								InterfaceManager.Get().PopOffset();
							}
							GUI.EndGroup();
							
							Helper.RemoveNotSoLocalVariable("item" + (itemName ?? String.Empty));
							
							emptyList = false;
						
						    itemIndex++;
							// Example: with itemLimit 2, the loop stops after the second rendered
							// item; with itemLimit 0, it runs through the whole source.
							if(itemIndex >= itemLimit && itemLimit > 0)
							{
								break;
							}
						}
                    }
                }

				// Restores the element's own height once the item loop ends.
				temporaryHeight = base.height;
				
                // emptyList stays true if the source is null or empty, or if every item was
                // skipped.
                if (emptyList)
                {
			        GUI.BeginGroup(new Rect(0, _currentItemPosition, currentItemWidth, nothingHeight));
			        InterfaceManager.Get().PushOffset(new Vector2(0, _currentItemPosition));

					if(doAdvanceItems)
					{
						_currentItemPosition += nothingHeight;
					}

					temporaryHeight = nothingHeight;
					
					_nothingContainerComponent.UpdateAll();
					_nothingContainerComponent.RenderAll();

					InterfaceManager.Get().PopOffset();
			        GUI.EndGroup();
				}

				Helper.RemoveNotSoLocalVariable("listView" + (itemName ?? String.Empty));	

				InterfaceManager.Get().PopOffset();
		        GUI.EndGroup();
				
				// Saved before the reset so scripts can size following elements from the height
				// this frame used.
				_lastTotalHeight = _currentItemPosition;
				_currentItemPosition = 0;
			}
        }

        protected override void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // On explicit disposal, the data reference is dropped and all three template
                    // containers are disposed before the base class runs.
                    dataSourceDescription = null;

                    _itemContainerComponent.Dispose();
                    _spacerContainerComponent.Dispose();
                    _nothingContainerComponent.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
