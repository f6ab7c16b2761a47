/*
 * Supports date-based dataset animations, removal of loaded datasets spread over calls, downloaded
 * data inventories, shareable links and gallery XML. The singleton EyesOnTheEarth keeps parsed
 * DataInventory objects keyed by URL. UpdateDataInventory downloads an inventory file and
 * ParseDataInventory stores it; animation loading, map counting, calendar setup and gallery
 * building then read that inventory's date range and missing dates. Loading an animation builds
 * one dataset per available date from templates, adds them all to the document in a single parse
 * and places each in a trash can, which EmptyDatasetTrashCan stages and
 * UpdateDatasetTrashCanEmptying removes one per call. CreateShortcutURI packs clock, camera,
 * document identifiers and flags into a link to be shortened, and ParseURIFlags applies those
 * flags back.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Explorer.Unique
{
    public class EyesOnTheEarth
    {
        // This class holds the inventory of dates for imagery of a given target.
        [EcmaScript.ExposedMember]
        public class DataInventory
        {
            /// <summary>
            /// Inclusive first and last dates of the inventory; ParseDataInventory fills them from
            /// the file's second line.
            /// </summary>
            [EcmaScript.ExposedMember]
            public DateTime rangeStart;

            [EcmaScript.ExposedMember]
            public DateTime rangeEnd;

            /// <summary>
            /// Null until InitializeMissingDatesArray runs. ParseDataInventory calls it for every
            /// inventory it creates, so those have at least an empty array; IsDateMissing and the
            /// loaders throw on a null one.
            /// </summary>
            private DateTime[] _missingDates;
            public DateTime[] missingDates
            {
                get
                {
                    return this._missingDates;
                }
            }

            /// <summary>
            /// A negative count leaves the existing array in place; any other count replaces it
            /// with that many default DateTime entries, discarding earlier dates.
            /// </summary>
            public void InitializeMissingDatesArray(int count)
            {
                if (count >= 0)
                {
                    this._missingDates = new DateTime[count];
                }
            }

            /// <summary>
            /// Out-of-range indexes are ignored; slots never filled keep DateTime's default value.
            /// </summary>
            public void AddMissingDate(int index, DateTime missingDate)
            {
                if (index >= 0 && index < this._missingDates.Length)
                {
                    this._missingDates[index] = missingDate;
                }
            }

            /// <summary>
            /// Linear scan with exact DateTime equality, so a date carrying a time of day never
            /// matches the midnight dates parsed from the file.
            /// </summary>
            [EcmaScript.ExposedFunction]
            public bool IsDateMissing(DateTime date)
            {
                for (int i = 0; i < this.missingDates.Length; i++)
                {
                    if (date == this.missingDates[i])
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// datasetTrashCan collects datasets to remove later, datasetsBeingDeleted holds the batch
        /// now being removed, and this flag tells UpdateDatasetTrashCanEmptying whether to work.
        /// </summary>
        private bool isEmptyingDatasetTrashCan;
        private List<Document.Content.IAnimatableContent> datasetTrashCan;
        private List<Document.Content.IAnimatableContent> datasetsBeingDeleted;

        /// <summary>
        /// Keys are the URL the download manager reports for an inventory download, which
        /// UpdateDataInventory requested after Application.ProcessUrl; lookups apply ProcessUrl as
        /// well.
        /// </summary>
        private Dictionary<string, DataInventory> dataInventoriesByUrl;

        private EyesOnTheEarth()
        {
            this.datasetTrashCan = new List<Document.Content.IAnimatableContent>();
            this.datasetsBeingDeleted = new List<Document.Content.IAnimatableContent>();
            this.dataInventoriesByUrl = new Dictionary<string, DataInventory>();
        }

        private static EyesOnTheEarth instance = null;
        /// <summary>
        /// Creates the single instance on first call.
        /// </summary>
        public static EyesOnTheEarth Get()
        {
            if (instance == null)
            {
                instance = new EyesOnTheEarth();
            }

            return instance;
        }

        /// <summary>
        /// Null is skipped, so a lookup that found nothing can be passed straight in; duplicates
        /// are not filtered.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public void AddDatasetToTrashCan(Document.Content.IAnimatableContent dataset)
        {
            if (dataset != null)
            {
                this.datasetTrashCan.Add(dataset);
            }
        }

        /// <summary>
        /// Moves the whole trash can into the batch being deleted and starts emptying. With an
        /// empty trash can it instead stops emptying, and any datasets still in the batch stay
        /// until a later non-empty call restarts it.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public void EmptyDatasetTrashCan()
        {
            if (this.datasetTrashCan.Count > 0)
            {
                this.isEmptyingDatasetTrashCan = true;
                this.datasetsBeingDeleted.AddRange(this.datasetTrashCan);
                this.datasetTrashCan.Clear();
            }
            else
            {
                this.isEmptyingDatasetTrashCan = false;
            }
        }

        /// <summary>
        /// Removes at most one staged dataset per call, oldest first, and clears the flag once the
        /// batch is empty, so removals are spread over repeated calls.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public void UpdateDatasetTrashCanEmptying(Document.Document document)
        {
            if (this.isEmptyingDatasetTrashCan)
            {
                if (this.datasetsBeingDeleted.Count > 0)
                {
                    document.RemoveFromDocument(this.datasetsBeingDeleted[0]);
                    this.datasetsBeingDeleted.RemoveAt(0);
                }
                else
                {
                    this.isEmptyingDatasetTrashCan = false;
                }
            }
        }

        /// <summary>
        /// Returns the next date of an animation sequence; the loaders and counters differ only in
        /// which step they pass.
        /// </summary>
        private delegate DateTime AdvanceDateTimeForAnimation(DateTime currentDate);

        /// <summary>
        /// The three public loaders pass a daily step, a monthly step or a step through days 1 to 4
        /// of each month to the shared loader.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public void LoadDailyDatasetsForAnimation(string name, string dataFolder, Document.Document document, DateTime startDate, DateTime endDate, DataInventory dataInventory, string templateString, Document.Content.DatasetAnimation datasetAnimation, string datasetIdTemplateString)
        {
            this.LoadDatasetsForAnimation(name, dataFolder, document, startDate, endDate, dataInventory, templateString, datasetAnimation, datasetIdTemplateString, new AdvanceDateTimeForAnimation(AdvanceDateTimeByOneDay));
        }

        [EcmaScript.ExposedFunction]
        public void LoadMonthlyDatasetsForAnimation(string name, string dataFolder, Document.Document document, DateTime startDate, DateTime endDate, DataInventory dataInventory, string templateString, Document.Content.DatasetAnimation datasetAnimation, string datasetIdTemplateString)
        {
            this.LoadDatasetsForAnimation(name, dataFolder, document, startDate, endDate, dataInventory, templateString, datasetAnimation, datasetIdTemplateString, new AdvanceDateTimeForAnimation(AdvanceDateTimeByOneMonth));
        }

        [EcmaScript.ExposedFunction]
        public void LoadQuarterlyInterpolatedMonthlyDatasetsForAnimation(string name, string dataFolder, Document.Document document, DateTime startDate, DateTime endDate, DataInventory dataInventory, string templateString, Document.Content.DatasetAnimation datasetAnimation, string datasetIdTemplateString)
        {
            this.LoadDatasetsForAnimation(name, dataFolder, document, startDate, endDate, dataInventory, templateString, datasetAnimation, datasetIdTemplateString, new AdvanceDateTimeForAnimation(AdvanceDateTimeByQuarterlyInterpolatedMonth));
        }

        /// <summary>
        /// Builds one dataset per available date from startDate up to the earlier of endDate and
        /// the inventory's rangeEnd. For each date not listed as missing it fills the placeholders
        /// in both templates, appends the dataset XML and adds the id as an animation frame. All
        /// the XML is parsed into the document in one call, then each frame's dataset goes into the
        /// trash can for later removal. A null document, inventory or animation returns with
        /// nothing changed.
        /// </summary>
        private void LoadDatasetsForAnimation(string name, string dataFolder, Document.Document document, DateTime startDate, DateTime endDate, DataInventory dataInventory, string templateString, Document.Content.DatasetAnimation datasetAnimation, string datasetIdTemplateString, AdvanceDateTimeForAnimation dateTimeAdvanceFunc)
        {
            if (document == null || dataInventory == null || datasetAnimation == null)
            {
                return;
            }
            // The clamp happens before the swap: with the inventory starting on the 10th, a start
            // on the 5th and an end on the 8th, start becomes the 10th, then 8 < 10 swaps them, so
            // stepping runs from the 8th to the 10th.
            if (startDate < dataInventory.rangeStart)
            {
                startDate = dataInventory.rangeStart;
            }
            if (endDate < startDate)
            {
                DateTime temp = startDate;
                startDate = endDate;
                endDate = temp;
            }

            // Earlier frames are cleared first; if no date is available, the document gets an
            // empty addition.
            datasetAnimation.ClearAllFrames();
            string documentXml = string.Empty;
            DateTime dateTimeIndex = startDate;
            DateTime[] missingDates = dataInventory.missingDates;
            int missingDatesLength = missingDates.Length;
            while (dateTimeIndex <= endDate && dateTimeIndex <= dataInventory.rangeEnd)
            {
                bool isMissingDate = false;
                // Matching is by exact equality, so missing dates must carry the same time of day
                // as the stepped dates.
                for (int i = 0; i < missingDatesLength; i++)
                {
                    if (dateTimeIndex == missingDates[i])
                    {
                        isMissingDate = true;
                        break;
                    }
                }
                if (!isMissingDate)
                {
                    // Create the dataset XML.
                    string dsXml = templateString;
                    dsXml = dsXml.Replace("${NAME}", name);
                    dsXml = dsXml.Replace("${DATAFOLDER}", dataFolder);
                    // Placeholders become two-digit fields: the year's last two digits, then a
                    // zero-padded month and day, so the ninth day gives "09". Replace substitutes
                    // every occurrence.
                    dsXml = dsXml.Replace("${YEAR}", dateTimeIndex.ToString("yy"));
                    dsXml = dsXml.Replace("${MONTH}", dateTimeIndex.ToString("MM"));
                    dsXml = dsXml.Replace("${DAY}", dateTimeIndex.ToString("dd"));
                    documentXml += dsXml;

                    // Get the dataset uniqueID.
                    string id = datasetIdTemplateString;
                    id = id.Replace("${NAME}", name);
                    id = id.Replace("${DATAFOLDER}", dataFolder);
                    id = id.Replace("${YEAR}", dateTimeIndex.ToString("yy"));
                    id = id.Replace("${MONTH}", dateTimeIndex.ToString("MM"));
                    id = id.Replace("${DAY}", dateTimeIndex.ToString("dd"));
                    UnityEngine.Debug.Log("TEMPLET " + id);
                    datasetAnimation.AddFrame(id);
                }
                dateTimeIndex = dateTimeAdvanceFunc(dateTimeIndex);
            }

            // One parse covers all frames; the ids built from datasetIdTemplateString must match
            // ids in the generated XML for the lookups below to find the datasets.
            document.ParseAddition(documentXml);

            // If a lookup yields null, AddDatasetToTrashCan drops it.
            foreach (string id in datasetAnimation.frameIds)
            {
                AddDatasetToTrashCan(document.GetAnimatableContentById(id));
            }
        }

        private DateTime AdvanceDateTimeByOneDay(DateTime currentDate)
        {
            return currentDate.AddDays(1.0);
        }

        private DateTime AdvanceDateTimeByOneMonth(DateTime currentDate)
        {
            return currentDate.AddMonths(1);
        }
        /// <summary>
        /// Steps through days 1 to 4 of each month: from the 1st it gives the 2nd, 3rd and 4th,
        /// then the 5th exceeds 4, so it rewinds to the 1st and adds a month. A start after the
        /// 4th, such as the 15th, jumps straight to the 1st of the next month.
        /// </summary>
        private DateTime AdvanceDateTimeByQuarterlyInterpolatedMonth(DateTime currentDate)
        {
            currentDate = currentDate.AddDays(1.0);
            // We advance by one day, if it goes past the 4th and spills onto the next month, we then set it to the 1st and then add one month
            if (currentDate.Day > 4) {
                // AddDays(1 - Day) lands on the 1st of the same month; on the 5th that is four
                // days back.
                currentDate = currentDate.AddDays(1-currentDate.Day);
                currentDate = currentDate.AddMonths(1);
            }
            return currentDate;
        }

        /// <summary>
        /// Null when no inventory has been parsed for the processed URL, including while its
        /// download is still pending.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public DataInventory GetDataInventoryByUrl(string url)
        {
            url = Application.Get().ProcessUrl(url);
            if (this.dataInventoriesByUrl.ContainsKey(url))
            {
                return this.dataInventoriesByUrl[url];
            }
            return null;
        }

        /// <summary>
        /// Copies the range and missing dates into the calendar, clearing its old missing dates
        /// first; an unknown URL leaves the calendar untouched.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public void ApplyDataInventoryMissingDatesToCalendar(string url, Document.Interface.Custom.Calendar calendar)
        {
            DataInventory dataInventory = this.GetDataInventoryByUrl(url);
            if (dataInventory != null)
            {
                calendar.validDateRangeStart = dataInventory.rangeStart;
                calendar.validDateRangeEnd = dataInventory.rangeEnd;
                calendar.ClearMissingDates();
                foreach (DateTime missingDate in dataInventory.missingDates)
                {
                    calendar.AddMissingDate(missingDate);
                }
            }
        }
        
        /// <summary>
        /// Uses the same processed-URL key as GetDataInventoryByUrl, so it is true exactly when
        /// that lookup returns an inventory.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public bool CheckIfDataInventoryExists(string url)
        {
            return this.dataInventoriesByUrl.ContainsKey(Application.Get().ProcessUrl(url));
        }

        /// <summary>
        /// Queues the download at the front of the queue; ParseDataInventory handles the response
        /// later, so until then lookups return the previous inventory or null.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public void UpdateDataInventory(string url)
        {
            DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.Medium, Application.Get().ProcessUrl(url), null, new DownloadDoneDelegate(ParseDataInventory), null, 3, false);
        }

        /// <summary>
        /// Expects a fixed header on the first line, then six dash-separated integers for the
        /// range, so a-b-c-d-e-f gives rangeStart (a, b, c) and rangeEnd (d, e, f) as year, month,
        /// day. Each later line is one year-month-day missing date. A malformed number makes
        /// int.Parse or the DateTime constructor throw, and nothing is stored.
        /// </summary>
        private void ParseDataInventory(Download download, WWW webObject)
        {
            string url = DownloadManager.Get().GetURL(webObject);
            string responseText = webObject.text;
            if (responseText.StartsWith("This file is automatically generated by data_inventory.py. Last generation:"))
            {
                // The response text is valid.  Let's create the data.
                DataInventory dataInventory = new DataInventory();

                string[] lines = webObject.text.Split('\n');
                string[] dateRangeStrings = lines[1].Split('-');  // Second line is the date range.
                dataInventory.rangeStart = new DateTime(int.Parse(dateRangeStrings[0]), int.Parse(dateRangeStrings[1]), int.Parse(dateRangeStrings[2]));
                dataInventory.rangeEnd = new DateTime(int.Parse(dateRangeStrings[3]), int.Parse(dateRangeStrings[4]), int.Parse(dateRangeStrings[5]));

                // Parse missing dates.
                if (lines.Length > 2)
                {
                    // The array size is the count of lines after the range line; line i fills slot
                    // i-2.
                    dataInventory.InitializeMissingDatesArray(lines.Length-2);
                    for (int i = 2; i < lines.Length; i++)
                    {
                        string[] dateStrings = lines[i].Split('-');
                        dataInventory.AddMissingDate(i-2, new DateTime(int.Parse(dateStrings[0]), int.Parse(dateStrings[1]), int.Parse(dateStrings[2])));
                    }
                }
                else
                {
                    dataInventory.InitializeMissingDatesArray(0);
                }

                // Any older inventory for the URL is removed first because Dictionary.Add throws
                // on an existing key.
                if (this.dataInventoriesByUrl.ContainsKey(url))
                {
                    this.dataInventoriesByUrl.Remove(url);
                }
                this.dataInventoriesByUrl.Add(url, dataInventory);
            }
            else
            {
                // An invalid file leaves any inventory already stored for that URL in place.
                Console.Log("'" + DownloadManager.Get().GetURL(webObject) + "' data inventory file is invalid.", false);
            }
        }

        /// <summary>
        /// Removes queued entries containing "EyesData" but not "data_inventory", so inventory
        /// downloads keep going. An exception ends the scan and is swallowed.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public void CancelAllDatasetDownloads()
        {
            try
            {
                for (int i = 0; i < DownloadManager.Get().DownloadQueue.Length; i++)
                {
                    if (DownloadManager.Get().DownloadQueue[i].Contains("EyesData") && !DownloadManager.Get().DownloadQueue[i].Contains("data_inventory"))
                    {
                        if (DownloadManager.Get().RemoveFromQueue(DownloadManager.Get().DownloadQueue[i]))
                        {
                            // A successful removal shifts later entries down, so i steps back to
                            // recheck the entry now at the same index; the queue is re-read on
                            // each pass.
                            i--;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        [EcmaScript.ExposedFunction]
        public int CountDailyMaps(DateTime startDate, DateTime endDate, DataInventory dataInventory)
        {
            return this.CountMaps(startDate, endDate, dataInventory, new AdvanceDateTimeForAnimation(this.AdvanceDateTimeByOneDay));
        }

        [EcmaScript.ExposedFunction]
        public int CountMonthlyMaps(DateTime startDate, DateTime endDate, DataInventory dataInventory)
        {
            return this.CountMaps(startDate, endDate, dataInventory, new AdvanceDateTimeForAnimation(this.AdvanceDateTimeByOneMonth));
        }
        
        [EcmaScript.ExposedFunction]
        public int CountQuarterlyInterpolatedMonthlyMaps(DateTime startDate, DateTime endDate, DataInventory dataInventory)
        {
            return this.CountMaps(startDate, endDate, dataInventory, new AdvanceDateTimeForAnimation(this.AdvanceDateTimeByQuarterlyInterpolatedMonth));
        }

        /// <summary>
        /// Counts non-missing steps from startDate through endDate. Unlike the loader it neither
        /// clamps to the inventory's range nor swaps reversed dates, so a reversed range counts 0
        /// and dates outside rangeStart..rangeEnd are counted. Daily example: days 1 to 5 with day
        /// 3 missing gives 4.
        /// </summary>
        private int CountMaps(DateTime startDate, DateTime endDate, DataInventory dataInventory, AdvanceDateTimeForAnimation dateTimeAdvanceFunc)
        {
            int mapsCount = 0;
            DateTime dateTimeIndex = startDate;
            DateTime[] missingDates = dataInventory.missingDates;
            int missingDatesLength = missingDates.Length;
            while (dateTimeIndex <= endDate)
            {
                bool isMissingDate = false;
                for (int i = 0; i < missingDatesLength; i++)
                {
                    if (dateTimeIndex == missingDates[i])
                    {
                        isMissingDate = true;
                    }
                }
                if (!isMissingDate)
                {
                    mapsCount++;
                }
                dateTimeIndex = dateTimeAdvanceFunc(dateTimeIndex);
            }
            return mapsCount;
        }

        /// <summary>
        /// Counts non-missing days in the inclusive range, walking back from rangeEnd one day at a
        /// time; days 1 to 10 with one missing gives 9. The URL must already have a parsed
        /// inventory.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public int CountValidDates(string url)
        {
            DataInventory di = this.GetDataInventoryByUrl(url);
            int numDates = 0;
            for (DateTime offsetDateTime = di.rangeEnd; offsetDateTime >= di.rangeStart; offsetDateTime = offsetDateTime.AddDays(-1))
            {
                if (!di.IsDateMissing(offsetDateTime))
                {
                    numDates++;
                }
            }
            return numDates;
        }

        /// <summary>
        /// Walks back from rangeEnd over available dates, skips the first daysBack of them, then
        /// collects up to galleryImagesDisplayed dates as yyMMdd nodes. The stack reverses them so
        /// output is oldest first: with days 7 to 10 available, daysBack 1 and count 3, day 10 is
        /// skipped, 9, 8 and 7 are pushed, and the nodes read 7, 8, 9. A count of zero or less
        /// never equals imagesDisplayed, so every date back to rangeStart is used.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public string MakeImageGalleryHierarchy(string url, int daysBack, int galleryImagesDisplayed)
        {
            DataInventory di = this.GetDataInventoryByUrl(url);
            DateTime offsetDateTime = di.rangeEnd;
            DateTime limitDateTime = di.rangeStart;
            int imagesDisplayed = 0;
            Stack<string> xmlOutputStack = new Stack<string>();
            for (; offsetDateTime >= limitDateTime; offsetDateTime = offsetDateTime.AddDays(-1))
            {
                if (!di.IsDateMissing(offsetDateTime))
                {
                    
                    if (daysBack > 0)
                    {
                        daysBack -= 1;
                    }
                    else
                    {
                        xmlOutputStack.Push("<node date=\"" + offsetDateTime.ToString("yyMMdd") + "\"/>\n");
                        imagesDisplayed++;
                        if (imagesDisplayed == galleryImagesDisplayed)
                        {
                            break;
                        }
                    }
                }
            }
            
            string xmlOutput = "<hierarchyDataSource id=\"imageGallery\">\"\n";
            while (xmlOutputStack.Count > 0)
            {
                xmlOutput += xmlOutputStack.Pop();
            }
            // The logged text is the XML before the closing tag is appended.
            Explorer.Console.Get().Write(xmlOutput, false);
            xmlOutput += "</hierarchyDataSource>";
            return xmlOutput;
        }

        /// <summary>
        /// Substring match against each queued entry; any exception while reading the queue gives
        /// false.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public bool StringFoundInQueue(string searchQuery)
        {
            // searchQuery should be a unique string that would only show up in
            // the download cue if a download of interest was being processed.
            try
            {
                for (int i = 0; i < DownloadManager.Get().DownloadQueue.Length; i++)
                {
                    if (DownloadManager.Get().DownloadQueue[i].Contains(searchQuery))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }


        // The URL shortener's address, to which CreateShortcutURI appends the long URL.
        [EcmaScript.ExposedMember]
        public string urlShortener = "http://api.bitly.com/v3/shorten?login=sampleuser&apiKey=YOUR_BITLY_API_KEY" +
                 "&format=txt&longUrl=";

        /// <summary>
        /// Encodes the current state as a link: the launch URL, then query parameters for clock
        /// time and rate, orbit-camera target, zoom and orientation, the followed target, each
        /// non-empty document identifier, and a three-character flags string. The result is logged,
        /// escaped, appended to urlShortener and queued as an urgent immediate download whose
        /// completion is handled by Application.ShortcutURIShorteningDone.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public void CreateShortcutURI()
        {
            

            string currentURI = Application.Get().launchURL;
            // Every parameter below begins with "&", so the query starts with "?&".
            string outputURI = currentURI + "?";

            // =========== Date & Time =============
            // We need the date in a human readable format for the bitly analytics and we need the date in J2000 for Explorer

            string utcformat = "&utc={0:s}";
            // The J2000 clock time is converted to a DateTime and written with the invariant
            // culture in the pattern yyyy-MM-ddTHH:mm:ss.ff; the {0:s} specifier has no effect on
            // an argument that is already a string.
            outputURI += string.Format(utcformat, Common.Time.TimeUtil.J2000ToDateTime(Application.Get().clock.time).ToString("yyyy-MM-ddTHH:mm:ss.ff", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            string timerateformat = "&timerate={0:s}";
            outputURI += string.Format(timerateformat, Application.Get().clock.timeRate.ToString());


            // ============= Camera State ================
            // Camera stuff will be soley for Orbit Camera
            // tilt=" + s.tilt at the moment, we can derive tilt
            // from just magnitudeOfXZ and locPos

            if (Application.Get().mainCamera.currentState is Explorer.Camera.OrbitCamera)
            {
                Explorer.Camera.OrbitCamera orbitcam = Application.Get().mainCamera.currentState as Explorer.Camera.OrbitCamera;
                // Only this branch adds zoom and Euler angles; eulerAngles are in degrees and are
                // written with the current culture's ToString.
                outputURI += "&objectid=" + Application.Get().mainCamera.followTarget.id;
                outputURI += "&zoomlevel=" + orbitcam.zoomController.targetZoomLevel;
                // Magnitude of XZ is derivable from ZoomLevel, so no need to pass it further

                Quaternion quat = orbitcam.freeLook.GetOrientation();
                Vector3 s = quat.eulerAngles;
                outputURI += "&eulerx=" + s.x.ToString() + "&eulery=" + s.y.ToString() + "&eulerz=" + s.z.ToString();
            }

            // ============= Target of Camera ==============

            outputURI += "&objectid=" + Application.Get().mainCamera.followTarget.id;


            // ============= Other Document State =====================
            // EOE Climate Event
            Document.Document doc = DocumentManager.Get().activeDocuments[0];
            // The casts assume these identifiers exist with string or bool values in the first
            // active document; only non-empty strings are added, and currentIotdId is added only
            // when no climate event link is set and currentlyOnImagePatch is true.
            if ((string)doc.GetIdentifier("climateEventExlink") != string.Empty)
                outputURI += "&climateEventExlink=" + doc.GetIdentifier("climateEventExlink");
            else if ((bool)doc.GetIdentifier("currentlyOnImagePatch")) // An IOTD
                outputURI += "&currentIotdId=" + doc.GetIdentifier("currentIotdId");
            // Vital Signs
            if ((string)doc.GetIdentifier("vitalSignExlink") != string.Empty)
                outputURI += "&vitalSignExlink=" + doc.GetIdentifier("vitalSignExlink");
            // EOE Active DatasetGroup
            if ((string)doc.GetIdentifier("activeDatasetGroupExlink") != string.Empty)
                outputURI += "&activeDatasetGroupExlink=" + doc.GetIdentifier("activeDatasetGroupExlink");
            // EOE Active Dataset
            if ((string)doc.GetIdentifier("activeDatasetExlink") != string.Empty)
                outputURI += "&activeDatasetExlink=" + doc.GetIdentifier("activeDatasetExlink");
            // EOE Active Dataset Mode  (e.g. Wavelength!EYES_LAND_AIRS_C_tgs_Cloud and Fraction Liquid)
            if ((string)doc.GetIdentifier("activeDatasetModeExlink") != string.Empty)
                outputURI += "&activeDatasetModeExlink=" + doc.GetIdentifier("activeDatasetModeExlink");
            // EOE Active Date (e.g. 2014:05 and 2003:240)
            if ((string)doc.GetIdentifier("datasetDateRangeStartExlink") != string.Empty)
                outputURI += "&datasetDateRangeStartExlink=" + doc.GetIdentifier("datasetDateRangeStartExlink");
            if ((string)doc.GetIdentifier("datasetDateRangeEndExlink") != string.Empty)
                outputURI += "&datasetDateRangeEndExlink=" + doc.GetIdentifier("datasetDateRangeEndExlink");

            // ============= Flags ================
            // We'll define the camera use flags like so
            // 1[Anaglyph][EOE Object Comparison] 0 = default, 1 = car, 2 = scientist
            string flags = ((bool)doc.GetIdentifier("topographyIsOn")) ? "1" : "0";
            // Example: topography on, anaglyph off and the car object give flags "101".
            flags += Application.Get().mainCamera.isUsingAnaglyphic ? "1" : "0";
            
            // We need to handle sports cars and scientist. The default image...can't be spec'ed
            if (ComparisonManager.Get().GetCurrentEoeCompareObjectId() == "car")
            {
                flags += "1";
            }
            else if (ComparisonManager.Get().GetCurrentEoeCompareObjectId() == "scientist")
            {
                flags += "2";
            }
            else
            {
               flags += "0";
            }


            outputURI += "&flags=" + flags;

            Explorer.Console.Get().Write(outputURI, false);




            string urlshortener = this.urlShortener;
            // Spaces and delimiters are percent-escaped so the whole link travels as the value of
            // the shortener's last parameter.
            string longURL = urlshortener + outputURI.Replace(" ", "%20").Replace("#", "%23").Replace("$", "%24").Replace("%", "%25").Replace("&", "%26").Replace("@", "%40").Replace("=", "%3D").Replace("?", "%3F");
            // Cleared before the request is queued; ShortcutURIShorteningDone receives the
            // response.
            Application.Get().shortcutIsReady = false;
            DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, longURL, null, new DownloadDoneDelegate(Application.Get().ShortcutURIShorteningDone), null, 3, false);           
        }

        /// <summary>
        /// Reads the flags written by CreateShortcutURI: position 0 toggles topography rather than
        /// setting it, position 1 turns anaglyph on, and position 2 picks the car or scientist
        /// comparison for the document's objectid. A 0 changes nothing, and a string shorter than
        /// three characters throws IndexOutOfRangeException.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public void ParseURIFlags(string flags)
        {
            Document.Document doc = DocumentManager.Get().activeDocuments[0];
            if (flags[0] == '1')
                doc.ExecuteScript("ToggleTopography");
            if (flags[1] == '1')
                Application.Get().mainCamera.isUsingAnaglyphic = true;
            if (flags[2] == '1')
                ComparisonManager.Get().EoeCompareObject("car", (string)doc.GetIdentifier("objectid"));
            if (flags[2] == '2')
                ComparisonManager.Get().EoeCompareObject("scientist", (string)doc.GetIdentifier("objectid"));
        }


        /// <summary>
        /// Emits one node for each of the galleryImagesDisplayed comma-separated names that come
        /// just before the last daysBack names. Example: 10 names, count 3, daysBack 2 gives start
        /// index 5 and names 5, 6 and 7. When the list is too short the start index stays 0, and a
        /// count of zero or less never triggers the break, so every name from the start index is
        /// emitted.
        /// </summary>
        [EcmaScript.ExposedFunction]
        public string MakeNewsArchiveHierarchy(string names, int daysBack, int galleryImagesDisplayed)
        {
            string[] inputnames = names.Split(',');

            string xmlOutput = "<hierarchyDataSource id=\"newsArchive\">\"\n";
            int imagesDisplayed = 0;
            int n = 0;
            if ((inputnames.Length - galleryImagesDisplayed - daysBack) > 0 )
            {
                n = inputnames.Length - galleryImagesDisplayed - daysBack;
            }

            for (int i=n; i < inputnames.Length; i++)
            {
                xmlOutput += "<node name=\"" + inputnames[i] + "\"/>\n";
                imagesDisplayed++;
                if (imagesDisplayed == galleryImagesDisplayed)
                    break;
 
            }
            xmlOutput += "</hierarchyDataSource>";
            return xmlOutput;
        }
    }
}
