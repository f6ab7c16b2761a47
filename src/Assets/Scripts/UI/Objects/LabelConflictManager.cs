using System.Collections.Generic;

using UnityEngine;

using Explorer.Objects;

namespace Explorer
{
	/// <summary>
	/// Manages label conflicts between a list of rendered labels.
	/// </summary>
	public class LabelConflictManager
	{
		// All threshold settings are fractions in UV screen space.

		/// <summary>
		/// Threshold for considering overlapping labels minorly conflicting.
		/// </summary>
		[EcmaScript.ExposedMember]
		public float minorThreshold = 0.1f;

		/// <summary>
		/// Threshold for considering overlapping labels majorly conflicting.
		/// </summary>
		[EcmaScript.ExposedMember]
		public float majorThreshold = 0.55f;

		/// <summary>
		/// Threshold for splitting up a major conflict group
		/// </summary>
		[EcmaScript.ExposedMember]
		public float splitThreshold = 0.25f;

		/// <summary>
		/// Maximum number of iterations to solve a simple conflict group
		/// </summary>
		[EcmaScript.ExposedMember]
		public int maxIterations = 16;

		/// <summary>
		/// All rendered labels, gets cleared on the left eye pass.
		/// </summary>
		public List<Label> renderedLabels;

		/// <summary>
		/// Labels to be drawn this frame, adjusted for AR camera.
		/// </summary>
		List<LabelListEntry> draws;

		/// <summary>
		/// Labels to be skipped because of a big expanded group.
		/// </summary>
		List<Label> blacklist;
		
		/// <summary>
		/// All conflict groups, blown away every frame.
		/// </summary>
		List<ConflictGroup> conflictGroups;

		/// <summary>
		/// Which group we're showing an expanded view for.
		/// </summary>
		ConflictGroup expandedGroup;

		/// <summary>
		/// Keep track of what label we're mousing over to show.
		/// </summary>
		Label mouseOverLabel;

		/// <summary>
		/// Private so that the only instance is the one created lazily by Get().
		/// </summary>
		LabelConflictManager()
		{
			renderedLabels = new List<Label>();

			draws = new List<LabelListEntry>();
			blacklist = new List<Label>();
			conflictGroups = new List<ConflictGroup>();
		}

		/// <summary>
		/// Singleton to manage label conflicts.
		/// </summary>
		static LabelConflictManager instance = null;

		/// <summary>
		/// Configurable switch - manage conflicts or not.
		/// </summary>
		[EcmaScript.ExposedMember]
		public bool manageConflicts;
		
		/// <summary>
		/// Gets the singleton.
		/// </summary>
		/// <returns>The singleton.</returns>
		public static LabelConflictManager Get()
		{
			if (instance == null)
			{
				instance = new LabelConflictManager();
			}
			return instance;
		}

		/// <summary>
		/// The rect is captured when the entry is built, so later offset changes to the label do
		/// not show up in it.
		/// </summary>
		private struct LabelListEntry
		{
			public Label label;
			public Rect rect;

			public LabelListEntry(Label lab, Camera.Camera explorerCamera, bool correct = true)
			{
				label = lab;
				rect = lab.getScreenRect(explorerCamera, correct);
			}

			public static int SortLabelList(LabelConflictManager.LabelListEntry a, LabelConflictManager.LabelListEntry b)
			{
				// Sorts descending by rect.x + height/2; keys 30 and 10 put the 30 entry first.
				float distBetweenRects = (a.rect.x + a.rect.height / 2f) - (b.rect.x + b.rect.height / 2f);
				return distBetweenRects > 0 ? -1 : distBetweenRects < 0 ? 1 : 0;
			}
		}

		/// <summary>
		/// Returns the greatest overlap fraction of any label in x against any drawn or group rect,
		/// measured relative to the group label.
		/// </summary>
		static float TryOverlap(List<Label> x, Camera.Camera explorerCamera)
		{
			float c = 0;

			List<Rect> screenRects = new List<Rect>();

			// Get the draws - all already in screen coordinates.
			foreach (LabelListEntry l in Get().draws)
			{
				screenRects.Add(l.rect);
			}

			// Rects from j onward belong to the group; earlier ones only serve as obstacles.
			int j = screenRects.Count;

			// Get the group - need to get it in screen coordinates.
			foreach (Label l in x)
			{
				screenRects.Add(l.getScreenRect(explorerCamera));
			}
			
			for (; j < screenRects.Count; j++)
			{
				foreach (Rect rect in screenRects)
				{
					// c is the greatest pairwise conflict.
					if (ContainsRect(screenRects[j], rect))
					{
						// Skips the rect compared with itself, and also any other rect with an
						// identical position and size.
						if (!screenRects[j].Equals(rect))
						{
							c = Mathf.Max(c, CompareRects(screenRects[j], rect));
						}
					}
				}


			}

			return c;
		}

		/// <summary>
		/// True when any corner of from lies inside to. A cross-shaped overlap with no corner
		/// inside returns false.
		/// </summary>
		static bool ContainsRect(Rect from, Rect to)
		{
			return to.Contains(new Vector2(from.xMin, from.yMin)) ||
						to.Contains(new Vector2(from.xMax, from.yMin)) ||
						to.Contains(new Vector2(from.xMax, from.yMax)) ||
						to.Contains(new Vector2(from.xMin, from.yMax));
		}

		/// <summary>
		/// Fraction of from's area covered by to, and 0 for a zero-area from. A 10x10 at (0,0)
		/// against a 10x10 at (5,5) gives 25/100 = 0.25. A 10x10 inside a 20x20 gives 1, but the
		/// reverse gives 0 because no corner of the big rect is inside.
		/// </summary>
		static float CompareRects(Rect from, Rect to)
		{
			// The percent overlap, compare from to to.
			float area1 = from.width * from.height;

			if (ContainsRect(from, to) && area1 != 0)
			{
				// Order matters, the returned conflict is wrt 'from'.
				float minX = Mathf.Max(from.xMin, to.xMin);
				float maxX = Mathf.Min(from.xMax, to.xMax);
				float minY = Mathf.Max(from.yMin, to.yMin);
				float maxY = Mathf.Min(from.yMax, to.yMax);

				float intersectionArea = (maxX - minX) * (maxY - minY);

				return intersectionArea / area1;
			}
			return 0;
		}

		/// <summary>
		/// Gathers a list of all mouse-overs for PreUpdate()
		/// </summary>
		/// <param name="explorerCamera">The current camera.</param>
		public void PreUpdateLabels(Camera.Camera explorerCamera)
		{
			if (!manageConflicts)
			{
				foreach (Label label in renderedLabels)
				{
					if (label.isDisposed)
					{
						continue;
					}
					label.UpdateMouseOver(explorerCamera);
				}
			}

			// Only the left-eye pass clears renderedLabels and updates the expanded state.
			if (!explorerCamera.isLeftEye)
			{
				return;
			}

			// The left eye pass occurs first.
			renderedLabels.Clear();

			if (manageConflicts)
			{
				// The expanded group stays open only while the mouse is over one of its labels.
				// Collapsing it zeroes its conflict widths.
				if (expandedGroup != null)
				{
					bool enableCollapse = false;
					// If we're expanding a conflict group, is it time to collapse?
					foreach (Label l in expandedGroup.labels)
					{
						if (l.UpdateMouseOver(explorerCamera))
						{
							enableCollapse = true;
							mouseOverLabel = l;
						}
					}

					if (!enableCollapse)
					{
						expandedGroup.isshowing = false;
						expandedGroup = null;
					}
				}

				// Uses the draws from the previous UpdateLabels. Hovering a major group that is
				// not already expanded opens it and collapses the old one; if several are hovered,
				// the last one wins.
				foreach (LabelListEntry entry in draws)
				{
					if (blacklist.Contains(entry.label))
					{
						continue;
					}
					if (!entry.label.UpdateMouseOver(explorerCamera) || entry.label.conflictGroup == null || !entry.label.conflictGroup.major || entry.label.conflictGroup == expandedGroup)
					{
						continue;
					}
					if (expandedGroup != null)
					{
						expandedGroup.isshowing = false;
					}
					expandedGroup = entry.label.conflictGroup;
					expandedGroup.isshowing = true;
					mouseOverLabel = entry.label;
				}
			}
		}

		/// <summary>
		/// Manages the conflicts in all labels.
		/// </summary>
		public void UpdateLabels(Camera.Camera explorerCamera)
		{

			if (!manageConflicts)
			{
				foreach (Label label in renderedLabels)
				{
					if (label.isDisposed)
					{
						continue;
					}
					label.enableDraw();
					label.UpdateMouseOver(explorerCamera);
				}
				return;
			}

			// If we're on the other eye
			if (!explorerCamera.isLeftEye)
			{
				foreach (LabelListEntry entry in draws)
				{
					if (blacklist.Contains(entry.label))
					{
						continue;
					}
					entry.label.enableDraw();
				}
				return;
			}

			// This should only be called during the left eye pass
			draws.Clear();
			blacklist.Clear();

			// Adjust draws and group for AR camera
			// Requirements - renderedLabels must be in screenspace

			List<Label> maybe = new List<Label>();
			List<Label> added = new List<Label>();
			
			// accumulate list of new labels for draws
			foreach (Label label in renderedLabels)
			{
				bool add = false;

				foreach (Label l in renderedLabels)
				{
					if (l == label)
					{
						continue;
					}

					float conflict = CompareRects(label.getScreenRect(explorerCamera, false), l.getScreenRect(explorerCamera, false));
					if (conflict <= minorThreshold)
					{
						continue;
					}

					// if we have at least 1 conflict label will just be added in the future
					if (label.conflictGroup == null && l.conflictGroup != null)
					{
						l.conflictGroup.Add(label);
					}
					
					if (label.conflictGroup != null && l.conflictGroup == null)
					{
						label.conflictGroup.Add(l);
					}
					
					if (label.conflictGroup == null && l.conflictGroup == null)
					{
						// We only care about conflict groups, so only make one when it comes up
						ConflictGroup newGroup = new ConflictGroup();
						newGroup.Add(label);
						newGroup.Add(l);
						// major is set only when a group is created; later major overlaps are
						// handled by the merge below.
						newGroup.major = (conflict > majorThreshold);
					}

					// If there's a major conflict, merge all the labels into one group
					if (label.conflictGroup != l.conflictGroup && conflict > majorThreshold)
					{
						label.conflictGroup.Merge(l.conflictGroup);
					}
					if (!added.Contains(label))
					{
						added.Add(label);
					}
					if (!added.Contains(l))
					{
						added.Add(l);
					}

					add = true;
				}

				if (!add)
				{
					if (!added.Contains(label))
					{
						// An unconflicted label that still holds a group is drawn below only if
						// FindSplits removes it from that group.
						if (label.conflictGroup != null)
						{
							maybe.Add(label);
						}
						else
						{
							draws.Add(new LabelListEntry(label, explorerCamera, false));
						}
					}
				}
			}

			// A copy, because FindSplits creates groups and removes them from conflictGroups while
			// this loop runs.
			List<ConflictGroup> tempList = new List<ConflictGroup>(conflictGroups);
			foreach (ConflictGroup cg in tempList)
			{
				cg.FindSplits(explorerCamera);
			}

			// Catches the last member dropped when a group shrinks to one, which FindSplits never
			// queues.
			foreach (Label l in added)
			{
				if (l.conflictGroup == null)
				{
					maybe.Add(l);
				}
			}

			// maybe never holds a label twice: the earlier branch takes only labels not in added,
			// the loop above only labels in added.
			foreach (Label l in maybe)
			{
				if (l.conflictGroup == null)
				{
					draws.Add(new LabelListEntry(l, explorerCamera, true));
				}
			}

			// Resolve sets text (" + N" or null), so the copy into conflictlabel must come after
			// it.
			foreach (var g in conflictGroups)
			{
				g.Resolve(explorerCamera);
				foreach (var l in g.labels)
				{
					l.conflictlabel = g.text;
				}
			}

			// Blacklist all labels in the expanded group.
			if (expandedGroup != null)
			{
				// Draws outside the expanded group that have a corner inside an expanded label are
				// skipped. Duplicates in blacklist are harmless, since it is only queried with
				// Contains.
				foreach (Label gl in expandedGroup.labels)
				{
					foreach (LabelListEntry dl in draws)
					{
						if (!expandedGroup.labels.Contains(dl.label) && ContainsRect(gl.getScreenRect(explorerCamera, true), dl.rect))
						{
							Get().blacklist.Add(dl.label);
						}
					}
				}
			}

			foreach (LabelListEntry entry in draws)
			{
				if (blacklist.Contains(entry.label))
				{
					continue;
				}
				entry.label.enableDraw();
			}
		}

		/// <summary>
		/// Conflict groups always indicate an overlap amongst members.
		/// </summary>
		public class ConflictGroup
		{
			/// <summary>
			/// All labels in the group.
			/// </summary>
			public List<Label> labels;

			/// <summary>
			/// Is the conflict major or minor?
			/// </summary>
			public bool major;

			/// <summary>
			/// The text to show on a collapsed overlap group.
			/// </summary>
			public string text;

			/// <summary>
			/// Is the group expanded?
			/// </summary>
			bool _isshowing;

			/// <summary>
			/// Which label is open in an expanded group
			/// </summary>
			Label hiddenLabel;

			/// <summary>
			/// Has some kind of offset applied?
			/// </summary>
			bool hasoffset;

			/// <summary>
			/// Every group registers itself with the manager and stays listed until Remove empties
			/// it or Merge absorbs it.
			/// </summary>
			public ConflictGroup()
			{
				labels = new List<Label>();
				major = false;
				text = null;
				hiddenLabel = null;
				hasoffset = false;
				_isshowing = false;
				Get().conflictGroups.Add(this);
			}

			public bool isshowing
			{
				get
				{
					return _isshowing;
				}
				set
				{
					_isshowing = value;
					if (!_isshowing)
					{
						// clear conflict widths
						foreach (Label l in labels)
						{
							l.conflictWidth = 0;
						}
					}
				}
			}

			/// <summary>
			/// A no-op for a label already in any group, so callers must clear conflictGroup first.
			/// Resets the label's conflict state.
			/// </summary>
			public void Add(Label lab)
			{
				if (lab.conflictGroup != null || labels.Contains(lab))
				{
					return;
				}
				labels.Add(lab);
				lab.conflictGroup = this;
				lab.conflictlabel = null;
				lab.conflictoffset = Vector2.zero;
				lab.conflictWidth = 0;
			}

			/// <summary>
			/// A group never keeps a single member. Removing one of two labels also removes the
			/// other, then the group unregisters itself.
			/// </summary>
			public void Remove(Label lab)
			{
				if (lab.conflictGroup != this || !labels.Contains(lab))
				{
					return;
				}
				labels.Remove(lab);
				lab.conflictGroup = null;
				lab.conflictlabel = null;
				lab.conflictoffset = Vector2.zero;
				lab.conflictWidth = 0;
				if (hiddenLabel == lab)
				{
					hiddenLabel = null;
					isshowing = false;
				}
				if (labels.Count == 0)
				{
					Get().conflictGroups.Remove(this);
				}
				else if (labels.Count == 1)
				{
					Remove(labels[0]);
				}
			}

			/// <summary>
			/// conflictGroup is nulled first because Add rejects labels that still have a group. g
			/// ends empty and unregistered, and its expanded state carries over.
			/// </summary>
			public void Merge(ConflictGroup g)
			{
				major = major || g.major;
				foreach (Label l in g.labels)
				{
					l.conflictGroup = null;
					Add(l);
				}
				g.labels.Clear();
				if (g.isshowing)
				{
					hiddenLabel = g.hiddenLabel;
				}
				isshowing = isshowing || g.isshowing;
				if (Get().expandedGroup == g)
				{
					Get().expandedGroup = this;
				}
				Get().conflictGroups.Remove(g);
			}

			/// <summary>
			/// Ascending by size, so toSplit[0] is the smallest cluster.
			/// </summary>
			private static int SortSplits(List<Label> a, List<Label> b)
			{
				// Just go by size.
				return a.Count - b.Count;
			}

			/// <summary>
			/// Iterates over all labels in a conflict group, comparing all pairwise combinations, looking for significant overlaps (without that overlap being a conflict via ConflictGroup)
			/// </summary>
			/// <param name="explorerCamera">The current camera.</param>
			public void FindSplits(Camera.Camera explorerCamera)
			{
				List<List<Label>> toSplit = new List<List<Label>>();

				foreach (Label a in labels)
				{
					bool alreadySplit = false;
					foreach (List<Label> c in toSplit)
					{
						if (c.Contains(a))
						{
							alreadySplit = true;
						}
					}
					// This initial 'a' *may* be ok by itself now.
					if (!alreadySplit)
					{
						List<Label> newList = new List<Label>();
						newList.Add(a);
						toSplit.Add(newList);
					}

					foreach (Label b in labels)
					{
						if (a == b)
						{
							continue;
						}
						float conflict = CompareRects(a.getScreenRect(explorerCamera, false), b.getScreenRect(explorerCamera, false));
						if (conflict <= Get().splitThreshold)
						{
							continue;
						}

						// Let's see if a overlaps with any existing group
						foreach (List<Label> c in new List<List<Label>>(toSplit))
						{
							if (!c.Contains(a))
							{
								continue;
							}
							
							bool alreadySplit2 = false;
							foreach (List<Label> d in new List<List<Label>>(toSplit))
							{
								if (d.Contains(b))
								{
									alreadySplit2 = true;
									// These two are already split, no reason to check again.
									if (d != c)
									{
										// Merge
										c.AddRange(d);
										toSplit.Remove(d);
									}
								}
							}

							if (!alreadySplit2)
							{
								c.Add(b);
							}
						}
					}
				}

				toSplit.Sort(SortSplits);

				// The cluster that stays in this group is the smallest one, or, when expanded, the
				// one holding the mouse-over label.
				int skipIndex = 0;
				// Check to see if the mouse is over something, in that case, make sure to keep that label in the major group.
				if (isshowing)
				{
					foreach (List<Label> l in toSplit)
					{
						if (l.Contains(Get().mouseOverLabel))
						{
							skipIndex = toSplit.IndexOf(l);
						}
					}
				}

				foreach (List<Label> l in toSplit)
				{
					if (l == toSplit[skipIndex])
					{
						// Skip the 'main' label, it'll still be in a label conflict group and resolved as such
						continue;
					}
					if (l.Count > 1)
					{
						// Yuck, we need a new conflict inside of a conflict, recursion.
						ConflictGroup newGroup = new ConflictGroup();
						foreach (Label lab in l)
						{
							// Get ready to screw around with it, need to null out the group in the label and the group in the entry.
							Remove(lab);
							newGroup.Add(lab);
						}
						newGroup.FindMajority(explorerCamera);
					}
					else
					{
						// Needed when calling FindSplits from UpdateLabels
						if (labels.Contains(l[0]))
						{
							// The label may already be gone if this group shrank to one member.
							Remove(l[0]);
						}
						Get().draws.Add(new LabelListEntry(l[0], explorerCamera));
					}
				}

				// see if the group is still major
				FindMajority(explorerCamera);
			}

			/// <summary>
			/// Recomputes major from scratch. A group that had offsets and becomes major again
			/// drops them.
			/// </summary>
			void FindMajority(Camera.Camera explorerCamera)
			{
				// Are any labels still majorly overlapping eachother?
				major = false;
				foreach (Label a in labels)
				{
					foreach (Label b in labels)
					{
						if (a != b && CompareRects(a.getScreenRect(explorerCamera, false), b.getScreenRect(explorerCamera, false)) > Get().majorThreshold)
						{
							major = true;
						}
					}
				}

				if (major && hasoffset)
				{
					// This used to be a nudge group that has been broken up and is now majorly conflicting again, so clear nudges.
					hasoffset = false;
					foreach (Label l in labels)
					{
						l.conflictoffset = Vector2.zero;
					}
				}
			}

			/// <summary>
			/// Resolves a conflict specific to this conflict group.
			/// </summary>
			/// <param name="explorerCamera">The current camera.</param>
			public void Resolve(Camera.Camera explorerCamera)
			{
				if (!major)
				{
					NudgeLabels(explorerCamera);
				}
				else if (isshowing)
				{
					ShowLabels(explorerCamera);
				}
				else
				{
					HideLabels(explorerCamera);
				}
			}

			/// <summary>
			/// Simple iterative algorithm, good when there are only 2 labels, but breaks down with 3 or more.
			/// </summary>
			/// <param name="explorerCamera">The current camera.</param>
			void NudgeLabels(Camera.Camera explorerCamera)
			{
				// Remove dissolves groups under two members, so fewer here means a group was left
				// inconsistent.
				if (labels.Count < 2)
				{
					throw new UnityException("Invalid conflict group!");
				}

				List<LabelListEntry> sorted = new List<LabelListEntry>();

				foreach (Label l in labels)
				{
					l.conflictoffset = Vector2.zero;
					sorted.Add(new LabelListEntry(l, explorerCamera));
				}

				sorted.Sort(LabelListEntry.SortLabelList);

				bool odd = (labels.Count % 2 != 0);

				// With 4 labels first=1 and second=2, so indices 0–1 move down and 2–3 move up.
				// With 5 labels first=0 and second=2, so index 1 never moves.
				int first = (labels.Count / 2) - 1 - (odd ? 1 : 0);
				int second = (labels.Count / 2);

				// The amount to nudge, in world units, relating to font size of the first label, rough estimate
				float stepsize = Get().minorThreshold * FontManager.Get().CalculateScreenSize(SettingsManager.Get().defaultLabelFont, "I").y / 4;

				// Keep track of the direction to nudge the labels, if direction needs to reverse
				float direction = 1;

				// last largest conflict
				float lastconflict = 2; // Initialized to an arbitrary number > 1

				// Stops once the conflict drops below minorThreshold or maxIterations is reached.
				// lastconflict starts above 1, the maximum overlap, so the first pass never
				// reverses direction.
				int i;
				for (i = 0; i < Get().maxIterations; i++)
				{
					// Largest conflict
					float currconflict = LabelConflictManager.TryOverlap(labels, explorerCamera);

					// We're done!
					if (currconflict < Get().minorThreshold)
					{
						break;
					}

					if (currconflict > lastconflict)
					{
						// We overshot, turn around!
						direction *= -1;
					}

					lastconflict = currconflict;

					// Loop through the lists, starting in the middle, moving in opposite directions
					float multiplier = 1;
					for (int a = first; a >= 0; a--)
					{
						sorted[a].label.conflictoffset.y -= direction * multiplier * stepsize;
						multiplier += 1;
					}

					multiplier = 1;
					for (int a = second; a < labels.Count; a++)
					{
						// The upper half grows by two steps per label (1, 3, 5 steps), the lower
						// half by one (1, 2, 3).
						sorted[a].label.conflictoffset.y += direction * multiplier * stepsize;
						multiplier += 1;
						multiplier += 1;
					}
				}

				// If there are any remaining small conflicts, that's OK.
				foreach (Label l in labels)
				{
					// Add it to the labels to draw
					Get().draws.Add(new LabelListEntry(l, explorerCamera));
				}

				// i is 0 only if the labels already fit before any nudge was applied.
				if (i > 0)
				{
					hasoffset = true;
				}

				text = null;
			}

			void HideLabels(Camera.Camera explorerCamera)
			{
				// Requires Label to be comparable; otherwise List.Sort throws
				// InvalidOperationException.
				labels.Sort();

				int ind = 0;
				foreach (Label l in labels)
				{
					if (SelectionManager.Get().selected != null && SelectionManager.Get().selected.objectPriority == l.labelPriority)
					{
						ind = labels.IndexOf(l);
					}
				}

				// The last label whose priority matches the selection wins, otherwise index 0.
				// With 4 labels the text is " + 3".
				hiddenLabel = labels[ind];
				text = " + " + (labels.Count - 1).ToString();

				if (hasoffset)
				{
					foreach (Label l in labels)
					{
						l.conflictoffset = Vector2.zero;
					}
					hasoffset = false;
				}

				// Add it to the labels to draw
				Get().draws.Add(new LabelListEntry(hiddenLabel, explorerCamera));
			}
			
			/// <summary>
			/// Adding the result to to's offset moves it onto fro's screen position.
			/// </summary>
			Vector2 TransformTo(Label to, Label fro, Camera.Camera explorerCamera)
			{
				// This method doesn't work for getting relative coordinates to objects with the same screen coordinate (which stores the top left corner), so just hard code a value here
				Rect r1 = fro.getScreenRect(explorerCamera, false);
				Rect r2 = to.getScreenRect(explorerCamera, false);

				return new Vector2(r1.x - r2.x, r1.y - r2.y);
			}

			void ShowLabels(Camera.Camera explorerCamera)
			{
				labels.Sort();
				// Hey look, it's a show and tell!
				if (hiddenLabel == null)
				{
					// Prevent jarring label swaps by scrolling from showing a different label than predicted (and preventing flicker).
					hiddenLabel = labels[0];
				}
				
				float origwidth = hiddenLabel.getScreenRect(explorerCamera).width;

				List<Label> tree = new List<Label>();
				tree.Add(hiddenLabel);
				text = null;
				// First entry is now highest, grab all the other labels in the group
				foreach (Label l in labels)
				{
					l.conflictlabel = null;
					if (l != hiddenLabel)
					{
						tree.Add(l);
					}
				}

				Label prev = hiddenLabel;
				Vector2 accum = Vector2.zero;
				foreach (Label secondary in tree)
				{
					if (secondary == hiddenLabel)
					{
						continue;
					}

					Rect prevrect = prev.getScreenRect(explorerCamera, false);
					// Offsets accumulate: after a 40x10 label the next one sits 20 right and 10
					// up, and the one after that sits further on.
					accum += new Vector2(prevrect.width / 2.0f, -prevrect.height);
					
					secondary.conflictoffset = TransformTo(secondary, hiddenLabel, explorerCamera) + accum;

					Rect secondaryrect = secondary.getScreenRect(explorerCamera, false);
					// Extra width when the next label reaches past half of the previous one.
					prev.conflictWidth = secondaryrect.width > prevrect.width / 2.0f ? secondaryrect.width - prevrect.width / 2.0f : 0;
					prev = secondary;
				}

				if (hiddenLabel.getScreenRect(explorerCamera).width < origwidth)
				{
					hiddenLabel.conflictWidth = origwidth - hiddenLabel.getScreenRect(explorerCamera, false).width;
				}

				hasoffset = true;
				
				foreach (var l in labels)
				{
					// Add it to the labels to draw
					Get().draws.Add(new LabelListEntry(l, explorerCamera));
				}
			}
		}
	}
}
