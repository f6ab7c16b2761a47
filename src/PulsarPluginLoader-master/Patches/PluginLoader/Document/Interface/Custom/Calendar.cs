/*
 * Draws a floating date picker with its own skin, either as a month grid of day buttons or a year
 * grid of month buttons, depending on calendarLook. The picker tracks two dates. The first is the
 * month or year being shown, which the navigation buttons move. The second is the selected date,
 * which a click on a valid day or month sets; the click then runs the script named by the onChange
 * attribute with this element as its variable. A date can be selected only inside the valid range
 * and when it is not in the missing-date list. Both looks resize the element's height after
 * drawing so the grid fits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Xml;

namespace Explorer.Document.Interface.Custom
{
	using EcmaScript;

	public class Calendar : FloatingContentElement
	{
		private GUISkin 			calendarSkin;
		[ExposedMember]
		public CalendarLook 		calendarLook;
		[ExposedMember]
		public int 					defaultMonthDay = 1;
		[ExposedMember]
		public string				onChangeScriptId = string.Empty;
		private DateTime			currentDisplayDate;
		private DateTime			_selectedDate;
		public DateTime				validDateRangeStart;
		private DateTime			_validDateRangeEnd;
		private List<DateTime> 		missingDates;

		[ExposedMember] public static CalendarLook Daily = CalendarLook.Daily;
		[ExposedMember] public static CalendarLook Monthly = CalendarLook.Monthly;

		public Calendar (string id, Document parentDocument, Element parentElement)
			: base (id, parentDocument, parentElement)
		{
			calendarSkin = Resources.Load("Interface/New Calendar/Skin") as GUISkin;
			ResetValidDateRange();
			missingDates = new List<DateTime>();
			// The display date is set after ResetValidDateRange, whose end setter also moves the
			// display date, so the picker opens on the first of the current month.
			currentDisplayDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
			_selectedDate = currentDisplayDate;
		}

		[ExposedMember]
		public DateTime selectedDate { get {
				return _selectedDate;
			} }
		public DateTime validDateRangeEnd
		{
			get {
				return this._validDateRangeEnd;
			}
			set {
				// Moving the range end also jumps the display to that date.
				this._validDateRangeEnd = value;
				this.currentDisplayDate = value;
			}
		}

		[ExposedFunction]
		public void ResetValidDateRange() 
		{
			validDateRangeStart = new DateTime (1950, 1, 1);
			validDateRangeEnd = new DateTime (2050, 1, 1);
		}

		[ExposedFunction]
		public void ClearMissingDates()
		{
			missingDates.Clear ();
		}

		[ExposedFunction]
		public void AddMissingDate(DateTime date)
		{
			missingDates.Add (date);
		}

		#region Overrides (Parsing, Rendering, Updating & Disposing)
		public static Calendar Parse (XmlElement rootElem, Document parentDocument,
			Element parentElement)
		{
			string id = XmlParser.ParseStringAttribute ("id", rootElem, string.Empty);
			Calendar calendar = new Calendar (id, parentDocument, parentElement);
			calendar.Parse (rootElem);
			// Only calendars with an id are registered with the document.
			if (id != string.Empty) {
				parentDocument.AddToDocument (calendar);
			}
			return calendar;
		}

		public override void Parse (XmlElement rootElem)
		{
			if (rootElem != null) {
				onChangeScriptId = Explorer.Document.Parser.ParseEvent("onChange", rootElem, parentDocument, onChangeScriptId);
				base.Parse (rootElem);
			}
		}

		public override void Render ()
		{
			if (_isEnabled) {
				SetColor ();

				// The caller's skin is saved and restored after drawing so the calendar skin does
				// not carry over into other GUI calls. Inside the group, rectangles are relative
				// to the calendar's corner.
				GUISkin tempSkin = GUI.skin;
				GUI.skin = calendarSkin;

				GUI.BeginGroup (_rectComponent.rect, _contentComponent.content, "background");
				GUI.Box (new Rect (0, 0, _rectComponent.rect.width, _rectComponent.rect.height), String.Empty, 
					GUIStyle.none);
				switch (calendarLook) {
				case CalendarLook.Daily:
					RenderDailyLook ();
					break;
				case CalendarLook.Monthly:
					RenderMonthlyLook ();
					break;
				}

				GUI.EndGroup ();

				GUI.skin = tempSkin;
			}
		}

		private void RenderDailyLook()
		{
			// previous month button & next month button 
			if ( currentDisplayDate.AddMonths(-1 ) < validDateRangeStart.AddDays(-validDateRangeStart.Day + 1))
			{
			} else {
				// show the year back button
				if (currentDisplayDate.AddMonths (-12) > validDateRangeStart.AddDays(-validDateRangeStart.Day + 1))
				{
					// The back buttons appear only when the previous month does not fall before
					// the first day of the range's start month. The year-back button also needs
					// the date twelve months back to land strictly after that day.
					if ( GUI.Button(new Rect(11, 11, 20, 16), "", "backYear" )) {
						currentDisplayDate = currentDisplayDate.AddMonths (-12);
					}
				}
				if ( GUI.Button(new Rect(34, 11, 20, 16), "", "back" )) {
					currentDisplayDate = currentDisplayDate.AddMonths(-1);
				}

			}

			// current month
			GUI.Label(new Rect(0, 13, _rectComponent.rect.width, 26), currentDisplayDate.ToString("MMM yyyy").ToUpper(), "label" );

			// next month button
			if ( currentDisplayDate.AddDays(-(currentDisplayDate.Day - 1)).AddMonths(1) > validDateRangeEnd ) {
			} else {
				// Next month button
				if( GUI.Button( new Rect(this._rectComponent.rect.width - 20 - 20 - 3 - 11, 11, 20, 16), "", "forward" ) ) {
					// The forward buttons are hidden once the first day of the next month lies
					// past the range end.
					currentDisplayDate = currentDisplayDate.AddMonths(1);
				}
				// show the year forward button if needed
				if ( currentDisplayDate.AddMonths(12) < validDateRangeEnd ) {
					if( GUI.Button( new Rect(this._rectComponent.rect.width - 11 - 20, 11, 20, 16), "", "forwardYear" ) ) {
						currentDisplayDate = currentDisplayDate.AddMonths(12);
					}
				}

			}

			// Date widgets based on days in month
			float dayOffset = 25;
			DateTime toDayDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
			if (CheckIfDateIsValid (toDayDate)) {
				// The close button shifts right to make room for the today button only when today
				// can be selected.
				dayOffset = 47;

				// Today button
				if ( GUI.Button(new Rect((this._rectComponent.rect.width-86 - 8) / 2, this._rectComponent.rect.height - 27, 43, 16 ), "", "today" )) {
					// The display jumps to today by formatting it as a string and parsing it back;
					// the selection is then set directly from today.
					SetCurrentDisplayDate (toDayDate.ToString());
					_selectedDate = toDayDate;
					Helper.ExecuteScriptWithVariable(onChangeScriptId, (Document)_parentDocument, "element", this);
				}
			}

			// Close Calendar button
			if ( GUI.Button(new Rect((this._rectComponent.rect.width-86 - 8) / 2 + dayOffset, this._rectComponent.rect.height - 27, 43, 16 ), "", "close" )) {
				isEnabled = false;
			}

			int daysInMonth = DateTime.DaysInMonth (currentDisplayDate.Year, currentDisplayDate.Month);
			// DayOfWeek counts from Sunday as 0, so firstDay is -1 for a month starting on Sunday,
			// and the column (firstDay + i) % 7 puts day 1 in column 0. For a month starting on
			// Saturday, day 1 lands in column 6 and day 2 wraps to column 0 of row 1.
			int firstDay = (int)(new DateTime (currentDisplayDate.Year, currentDisplayDate.Month, 1).DayOfWeek) - 1;
			int endDateY = 0;
			for (int i = 1; i <= daysInMonth; i++) {
				// used to offset date widgets if first day of the month is not sunday
				DateTime showDate = new DateTime (currentDisplayDate.Year, currentDisplayDate.Month, i);
				int offsetX = (firstDay + i) % 7;
				int offsetY = (firstDay + i) / 7;
				endDateY = 32 + offsetY * 18;
				Rect dayButtonRect = new Rect (13 + (offsetX * 22), endDateY, 18, 15);
				if (CheckIfDateIsValid (showDate)) {
					string buttonStyle = "date";
					if (_selectedDate.Year == currentDisplayDate.Year && _selectedDate.Month 
						== currentDisplayDate.Month && _selectedDate.Day == i) {
						buttonStyle = "dateSelected";
					}
					if (GUI.Button (dayButtonRect, showDate.ToString ("dd"), buttonStyle)) {
						_selectedDate = new DateTime (currentDisplayDate.Year, currentDisplayDate.Month, i);
						Helper.ExecuteScriptWithVariable(onChangeScriptId, (Document)_parentDocument, "element", this);
					}
				} else {
					GUI.Box (dayButtonRect, showDate.ToString ("dd"), "dateDisabled");
				}
			}

			// The height is the last row's top plus the button height, a gap and the bottom button
			// strip. Five rows give an endDateY of 32 + 4 * 18 = 104, so the height is 154.
			this._rectComponent.height = endDateY + 15 + 8 + 27;
		}

		private void RenderMonthlyLook()
		{
			// Year forward / back buttons
			if ( currentDisplayDate.AddYears(-1).Year < validDateRangeStart.Year ) {
			} else if ( GUI.Button(new Rect(12, 11, 20, 16), "", "back" )) {
				currentDisplayDate = currentDisplayDate.AddYears(-1);
			}

			// Current display year
			GUI.Label(new Rect(0, 14, this._rectComponent.rect.width, 26), currentDisplayDate.ToString("yyyy").ToUpper(), "label" );

			if ( currentDisplayDate.AddYears(1).Year > validDateRangeEnd.Year ) {
			} else if ( GUI.Button(new Rect(146, 11, 20, 16), "", "forward" )) {
				currentDisplayDate = currentDisplayDate.AddYears(1);
			}

			// Close Calendar
			if( GUI.Button( new Rect(this._rectComponent.rect.width / 2 - 21, this._rectComponent.rect.height - 27, 43, 16), "", "close" ) ) {
				isEnabled = false;
			}

			// Monthly button widgets
			for (int i = 0; i < 12; i++) {
				// Each month is represented by defaultMonthDay, which is also the day compared
				// against missing dates in the monthly look.
				DateTime showDate = new DateTime (currentDisplayDate.Year, (i + 1), defaultMonthDay);
				// Months sit in three rows of four, 39.5 pixels apart horizontally and 18 pixels
				// apart vertically.
				Rect monthButtonRect = new Rect(12 + (39.5f * (i % 4)), 32 + ((i/4) * 18), 35, 15);
				if ( CheckIfDateIsValid(showDate)) {
					string buttonStyle = "date";
					if (_selectedDate.Year == currentDisplayDate.Year && _selectedDate.Month 
						== showDate.Month) {
						buttonStyle = "dateSelected";
					}
					if ( GUI.Button(monthButtonRect, showDate.ToString("MMM").ToUpper(), buttonStyle )) {
						_selectedDate = showDate;
						Helper.ExecuteScriptWithVariable(onChangeScriptId, (Document)this._parentDocument, "element", this);
					}
				}
				else {
					GUI.Box (monthButtonRect, showDate.ToString ("MMM").ToUpper (), "dateDisabled");
				}
			}

			this._rectComponent.height = 118;
		}

		private bool CheckIfDateIsValid(DateTime date) {
			if ( date < validDateRangeStart ) {
				return false;
			}
			if ( date > validDateRangeEnd ) {
				return false;
			}
			foreach ( DateTime missingDate in missingDates ) {
				// The daily look excludes a date only on an exact match. The monthly look excludes
				// a month only when a missing date falls on that month's defaultMonthDay.
				if (calendarLook == CalendarLook.Daily) {
					if (date == missingDate) {
						return false;
					}
				} else {
					if (date.Year == missingDate.Year && date.Month == missingDate.Month && defaultMonthDay == missingDate.Day) {
						return false;
					}
				}
			}
			return true;

		}

		protected override void Dispose (bool disposing)
		{
			if (!disposed) {
				// The loaded skin is destroyed whether or not disposal is explicit.
				UnityEngine.Object.Destroy(calendarSkin);
				if (disposing) {
					missingDates = null;
				}
			}
			base.Dispose (disposing);
		}

		#endregion 
		#region EcmaScript
		public enum CalendarLook {
			Daily	= 0,
			Monthly	= 1
		}
		#endregion

		[ExposedFunction]
		public void SetCurrentDisplayDate (string toDate)
		{
			try {
				// A string shorter than ten characters is read as a month and year: a
				// seven-character form like MM/yyyy becomes MM/01/yyyy before parsing.
				if (toDate.Length < 10 ) {
					toDate = toDate.Substring (0, 3) + "01/" + toDate.Substring(3, 4);
				}
				// If parsing throws, including on a null or too-short string, the error is
				// swallowed and both dates stay as they were.
				currentDisplayDate = DateTime.Parse (toDate);
				_selectedDate = currentDisplayDate;
			} catch {
			}

		}
	}
}
