/*
 * Wraps one card's XML element, reading and writing its scheduling values as attributes and
 * building its faces on first use. Each setter writes its attribute and then sets IsDirty. On a
 * change to true, IsDirty adds the card to ModifiedItemsContainer.Items and marks its CardSet
 * dirty. Remove detaches the element and flags the card deleted, AddAt reinserts it and clears
 * that flag, and Save saves only the faces already created.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.ComponentModel;

namespace ArtHistoryFlashcards
{
	public class Card : DependencyObject, INotifyPropertyChanged, ISerialization
	{
		public XElement storage;

		private CardSet cardSet;
		private CardFace frontFace, backFace;
		private ImageSource frontThumbnail, backThumbnail;
		private Canvas frontCanvas, backCanvas;
		private bool dirty;
		private bool deleted;
		/// <summary>
		/// Acts only on a real change, so repeated sets do not add the card to
		/// ModifiedItemsContainer.Items twice.
		/// </summary>
		public bool IsDirty
		{
			get { return dirty; }
			set
			{
				if (dirty != value)
				{
					dirty = value;
					if (dirty)
					{
						ModifiedItemsContainer.Items.Add(this);
						CardSet.IsDirty = true;
					}
					else if (ModifiedItemsContainer.Items.Contains(this))
						ModifiedItemsContainer.Items.Remove(this);
				}
			}
		}
		
		private Card()
		{
		}
		internal Card(XElement storage, CardSet cardSet)
		{
			this.storage = storage;
			this.cardSet = cardSet;
		}
		/// <summary>
		/// Checks run in order and later matches override earlier ones: no dates gives Off, equal
		/// dates give New!, and a LastViewed before today with NextView today or earlier gives
		/// Review, even over New!. Example: both dates yesterday gives Review, both today gives
		/// New!, and anything else stays Scheduled.
		/// </summary>
		public string SpacedStatus
		{
			get
			{
				String str = "Scheduled";
				DateTime today = DateTime.Now.Date;
				if (!LastViewed.HasValue && !NextView.HasValue)
				{
					str = "Off";
				}
				if (LastViewed.HasValue && NextView.HasValue && 
					(LastViewed.Value.Date == NextView.Value.Date))
				{
					str = "New!";
				}
				if (LastViewed.HasValue && LastViewed.Value.Date < today &&
					NextView.HasValue && NextView.Value.Date <= today)
				{
					str = "Review";
				}
				return str;
			}
		}
		public string Status
		{
			get
			{
				string status = "";
				try
				{
					XAttribute statusAttribute = storage.Attribute("status");
					if (statusAttribute != null)
					{
						status = statusAttribute.Value.ToString();
					}
				}
				catch
				{
				}
				return status;
			}
			set
			{
				storage.SetAttributeValue("status", value);
				IsDirty = true;
			}
		}
		/// <summary>
		/// A missing or unparsable attribute reads as null; the setter keeps only the date part,
		/// and null removes the attribute.
		/// </summary>
		public DateTime? LastViewed
		{
			get
			{
				DateTime? date = null;
				try
				{
					XAttribute dateattr = storage.Attribute("last_viewed");
					if (dateattr != null)
					{
						date = DateTime.Parse(dateattr.Value);
					}
				}
				catch
				{
				}
				return date;
			}
			set
			{
				String dateString = null;
				if (value.HasValue)
				{
					dateString = value.Value.ToShortDateString();
				}
				storage.SetAttributeValue("last_viewed", dateString);
				IsDirty = true;
			}
		}
		public DateTime? NextView
		{
			get
			{
				DateTime? date = null;
				try
				{
					XAttribute dateattr = storage.Attribute("next_view");
					if (dateattr != null)
					{
						date = DateTime.Parse(dateattr.Value);
					}
				}
				catch
				{
				}
				return date;
			}
			set
			{
				String dateString = null;
				if (value.HasValue)
				{
					dateString = value.Value.ToShortDateString();
				}
				storage.SetAttributeValue("next_view", dateString);
				IsDirty = true;
			}
		}
		/// <summary>
		/// A missing or unparsable attribute reads as 1; IV and EF below fall back to 2 and 2.5 the
		/// same way.
		/// </summary>
		public int Iteration
		{
			get
			{
				int iteration = 1;
				try
				{
					XAttribute iterationAttribute = storage.Attribute("iteration");
					if (iterationAttribute != null)
					{
						iteration = Int32.Parse(iterationAttribute.Value.ToString());
					}
				}
				catch
				{
				}
				return iteration;
			}
			set
			{
				storage.SetAttributeValue("iteration", value.ToString());
				IsDirty = true;
			}
		}
		public int IV
		{
			get
			{
				int iv = 2;
				try
				{
					XAttribute ivAttribute = storage.Attribute("iv");
					if (ivAttribute != null)
					{
						iv = Int32.Parse(ivAttribute.Value.ToString());
					}
				}
				catch
				{
				}
				return iv;
			}
			set
			{
				storage.SetAttributeValue("iv", value.ToString());
				IsDirty = true;
			}
		}
		public double EF
		{
			get
			{
				double ef = 2.5;
				try
				{
					XAttribute efAttribute = storage.Attribute("ef");
					if (efAttribute != null)
					{
						ef = Double.Parse(efAttribute.Value.ToString());
					}
				}
				catch
				{
				}
				return ef;
			}
			set
			{
				storage.SetAttributeValue("ef", value.ToString());
				IsDirty = true;
			}
		}
		/// <summary>
		/// One-based position in the set's list, worked out on each read, so UpdateIndex must be
		/// called to refresh bindings after the list changes.
		/// </summary>
		public int Index
		{
			get
			{
				return cardSet.Cards.IndexOf(this) + 1;
			}
		}
		/// <summary>
		/// Created once on first access from the current element, with the flag choosing the front
		/// side.
		/// </summary>
		public CardFace FrontFace
		{
			get
			{
				return (frontFace ?? (frontFace = new CardFace(storage, true)));
			}
		}
		public CardFace BackFace
		{
			get
			{
				return (backFace ?? (backFace = new CardFace(storage, false)));
			}
		}
		public ImageSource FrontThumbnail
		{
			get
			{
				return frontThumbnail;
			}
			set
			{
				if (frontThumbnail != value)
				{
					frontThumbnail = value;
					OnPropertyChanged("FrontThumbnail");
				}
			}
		}
		public ImageSource BackThumbnail
		{
			get
			{
				return backThumbnail;
			}
			set
			{
				if (backThumbnail != value)
				{
					backThumbnail = value;
					OnPropertyChanged("BackThumbnail");
				}
			}
		}
		/// <summary>
		/// Built by Storage.LoadCardFace on first access and cached; SetStorage does not clear
		/// these caches or the faces.
		/// </summary>
		public Canvas FrontCanvas
		{
			get
			{
				return (frontCanvas != null) ? frontCanvas : (frontCanvas = Storage.LoadCardFace(storage, true));
			}
		}

		public Canvas BackCanvas
		{
			get
			{
				return (backCanvas != null) ? backCanvas : (backCanvas = Storage.LoadCardFace(storage, false));
			}
		}
		public CardSet CardSet
		{
			get
			{
				return cardSet;
			}
			set
			{
				if (cardSet != value)
				{
					cardSet = value;
				}
			}
		}

		/// <summary>
		/// Inserts the element so it lands at index in cards. With three elements, index 1 goes
		/// before the second and index 3 goes after the last; add true places it after the element
		/// at index instead. An empty list just takes it first.
		/// </summary>
		internal void AddAt(XElement cards, int index, bool add = false)
		{
			XElement card = null;
			// Reset so a card reinserted after Remove is saved again.
			deleted = false;
			if (cards.Elements().Count() == 0)
			{
				cards.AddFirst(storage);
				return;
			}
			if (index == cards.Elements().Count())
			{
				card = cards.Elements().Last();
				add = true;
			}
			else
			{
				card = cards.Elements().ElementAt(index);
			}
			if (add)
			{
				card.AddAfterSelf(this.storage);
				return;
			}
			card.AddBeforeSelf(this.storage);
		}
		public void UpdateIndex()
		{
			this.OnPropertyChanged("Index");
		}
		/// <summary>
		/// Detaches the element and marks the card dirty so it is tracked as modified; Save then
		/// skips its faces.
		/// </summary>
		public void Remove()
		{
			deleted = true;
			storage.Remove();
			IsDirty = true;
		}
		public void Save()
		{
			// Cleared through the field, so the setter's removal from ModifiedItemsContainer.Items
			// does not run.
			dirty = false;
			if (deleted)
				return;
			if (frontFace != null)
				frontFace.Save();
			if (backFace != null)
				backFace.Save();
		}
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string prop)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}
		internal void SetStorage(XElement copy)
		{
			storage = copy;
		}
		private class CardStats
		{
			public string Values { get; set; }
		}
	}
}
