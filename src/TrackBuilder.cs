using System.Collections.Generic;
using UnityEngine;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// Handheld rollercoaster builder. Each new arrow is its own piece of track,
    /// so it can be restyled on its own.
    /// </summary>
    [DefaultExecutionOrder(-10)]
    public class TrackBuilder : MonoBehaviour
    {
        [Header("Pieces")]
        public TrackSplineConnector connector;

        public List<Transform> anchors = new List<Transform>();

        [Tooltip("The station root. It's always kept level and can't be removed.")]
        public Transform station;

        public Transform stationEntry;
        public Transform stationExit;

        [Tooltip("Spawned for each new segment.")]
        public GameObject anchorPrefab;

        [Header("New segments")]
        [Tooltip("Distance from the last piece to a newly added arrow, in meters.")]
        public float segmentLength = 0.8f;

        [Tooltip("New arrows are never placed lower than this height.")]
        public float minHeight = 0.15f;

        [Tooltip("The link button appears when the last piece is within this distance of the station entry, in meters.")]
        public float linkDistance = 0.6f;

        [Tooltip("How high above the joint the link button floats, in meters.")]
        public float linkHeight = 0.15f;

        [Tooltip("True when the last piece is connected back into the station.")]
        public bool closed;

        [Header("Buttons")]
        public TrackEndButton addButton;
        public TrackEndButton removeButton;
        public TrackEndButton linkButton;

        [Tooltip("How far past the last piece the buttons float, in meters.")]
        public float buttonDistance = 0.3f;

        [Tooltip("Sideways gap between the add and remove buttons, in meters.")]
        public float buttonSpacing = 0.18f;

        [Tooltip("Type and settings given to the next segment added (or the one that closes the loop).")]
        public SegmentSettings nextSegment;

        [Tooltip("While this train is on a test run, the arrows and buttons are hidden.")]
        public TrackTrain train;

        private readonly List<Transform> m_Points = new List<Transform>();
        private Camera m_Camera;

        // Fires when pieces are added, removed, or restyled, so the mesh
        // can rebuild without a per-frame check
        public event System.Action SegmentsChanged;

        /// <summary>
        /// With no anchors the station exit is the end, so new segments grow out of the station.
        /// </summary>
        public Transform LastPiece => anchors.Count > 0 ? anchors[anchors.Count - 1] : stationExit;

        public bool Editing => train == null || !train.IsRunning;

        private void OnEnable()
        {
            if (addButton != null) addButton.Pressed += AddSegment;
            if (removeButton != null) removeButton.Pressed += RemoveSegment;
            if (linkButton != null) linkButton.Pressed += ToggleLink;
            SyncConnector();
        }

        private void OnDisable()
        {
            if (addButton != null) addButton.Pressed -= AddSegment;
            if (removeButton != null) removeButton.Pressed -= RemoveSegment;
            if (linkButton != null) linkButton.Pressed -= ToggleLink;
        }

        private void LateUpdate()
        {
            // Re-levelled every frame after grabs have moved it, before Settle reads any
            // positions.
            if (station != null) station.rotation = LevelGrabTransformer.Flatten(station.rotation);
            // Order matters: Settle moves points first so the buttons below are placed at the
            // settled last piece.
            Settle();
            ShowAnchors(Editing);
            PlaceButtons();
        }

        // Editing is over while testing. The anchors and the buttons are
        // hidden then, so nobody can grab an arrow mid-run.
        private void ShowAnchors(bool visible)
        {
            foreach (Transform anchor in anchors)
            {
                if (anchor == null) continue;
                if (anchor.gameObject.activeSelf != visible) anchor.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Whether the track can be connected back into the station right now.
        /// </summary>
        public bool CanLink => !closed && anchors.Count > 0 && stationEntry != null &&
            Vector3.Distance(LastPiece.position, stationEntry.position) <= linkDistance;

        /// <summary>
        /// Connects the last piece into the station, or undoes that.
        /// </summary>
        public void ToggleLink()
        {
            if (closed)
            {
                // Undoing the link puts the last anchor back where it was before closing pulled it
                // into the station.
                RestoreStart(GetOrAddPiece(stationEntry));
                closed = false;
            }
            else if (CanLink)
            {
                // Set before SyncConnector so StartOf wraps the entry piece to the last anchor,
                // giving SaveStart the right start.
                closed = true;

                TrackPiece entry = GetOrAddPiece(stationEntry);
                entry.segment = nextSegment;
                // Cleared so SaveStart records the pose from just before this link, not a stale
                // one.
                entry.hasSavedStart = false;
                SyncConnector();

                SaveStart(entry);
                // Settle may now pull the last anchor toward the entry, which is why its pose was
                // saved first.
                Settle();
            }
            else return;

            SyncConnector();
            NotifySegmentsChanged();
        }

        public void AddSegment()
        {
            if (anchorPrefab == null || closed) return;

            Transform last = LastPiece;
            SegmentTypeInfo rule = SegmentTypes.Get(nextSegment.type);
            Pose lastPose = new Pose(last.position, last.rotation);
            // Clamping happens before the new position is taken from last.forward, so the new
            // piece follows the clamped heading; the pre-clamp pose is kept in lastPose for undo.
            if (rule.Constrained && anchors.Contains(last))
                last.rotation = SegmentConstraints.ClampAngles(last.rotation, rule);

            Vector3 position = last.position + last.forward * segmentLength;
            // Example: last piece at y 0.1 heading down with segmentLength 0.8 gives y below zero,
            // so it is raised to minHeight 0.15.
            position.y = Mathf.Max(position.y, minHeight);

            GameObject newPiece = Instantiate(anchorPrefab, position, last.rotation, transform);
            newPiece.name = "Anchor " + (anchors.Count + 1);
            Transform newAnchor = newPiece.transform;

            TrackPiece piece = GetOrAddPiece(newAnchor);
            piece.segment = nextSegment;
            piece.hasSavedStart = false;

            if (rule.Constrained && anchors.Contains(last))
            {
                // Removing this piece later puts the previous anchor back to its unclamped pose.
                piece.savedStart = lastPose;
                piece.hasSavedStart = true;
            }

            anchors.Add(newAnchor);
            SyncConnector();
            Settle();
            NotifySegmentsChanged();
        }

        public void RemoveSegment()
        {
            // The station's segment can't be removed, and neither can the
            // one that connects the ends while the track is closed
            if (anchors.Count == 0 || closed) return;

            Transform last = anchors[anchors.Count - 1];
            // Runs before the anchor leaves the list; RestoreStart only moves starts still in
            // anchors and found through m_Points.
            RestoreStart(last.GetComponent<TrackPiece>());

            anchors.RemoveAt(anchors.Count - 1);
            SyncConnector();

            // Destroy is deferred to the end of the frame, so the list and connector are rebuilt
            // first without it.
            Destroy(last.gameObject);
            NotifySegmentsChanged();
        }

        /// <summary>
        /// Changes what a segment is made of. Its settings are reset to the
        /// type's defaults.
        /// </summary>
        public void SetSegmentType(TrackPiece piece, SegmentType type)
        {
            if (piece == null || piece.segment.type == type) return;
            // Restore first so the new type's constraint is saved against the original start, not
            // one bent by the old type.
            RestoreStart(piece);
            piece.segment = SegmentSettings.Default(type);
            SaveStart(piece);
            Settle();
            NotifySegmentsChanged();
        }

        /// <summary>
        /// Remembers where a piece started, for the times it's restored.
        /// Only constrained pieces whose start is an anchor carry a start of their own.
        /// </summary>
        private void SaveStart(TrackPiece piece)
        {
            Transform start = StartOf(piece.transform);
            // Skips when a start is already saved, so repeated calls keep the earliest pose;
            // station points are never saved or moved.
            if (piece.hasSavedStart || start == null || !anchors.Contains(start)) return;
            if (!SegmentTypes.Get(piece.segment.type).Constrained) return;

            piece.savedStart = new Pose(start.position, start.rotation);
            piece.hasSavedStart = true;
        }

        /// <summary>
        /// Puts a piece's start back where it was (see SaveStart). No-op for
        /// pieces without a saved start.
        /// </summary>
        private void RestoreStart(TrackPiece piece)
        {
            if (piece == null || !piece.hasSavedStart) return;
            piece.hasSavedStart = false;

            Transform start = StartOf(piece.transform);
            if (start != null && anchors.Contains(start))
                start.SetPositionAndRotation(piece.savedStart.position, piece.savedStart.rotation);
        }

        private Transform StartOf(Transform end)
        {
            int index = m_Points.IndexOf(end);
            if (index > 0) return m_Points[index - 1];
            // In a closed loop the station entry's segment starts at the last point, wrapping
            // around.
            if (index == 0 && closed && m_Points.Count > 1) return m_Points[m_Points.Count - 1];
            return null;
        }

        /// <summary>
        /// Updates the settings of an existing segment.
        /// </summary>
        public void SetSegmentSettings(TrackPiece piece, SegmentSettings settings)
        {
            if (piece == null) return;

            // The type belongs to the card pinned on the arrow, not to the settings menu
            settings.type = piece.segment.type;

            piece.segment = settings;
            NotifySegmentsChanged();
        }

        /// <summary>
        /// Picks what the next segment added will be made of.
        /// </summary>
        public void SetNextSegmentType(SegmentType type)
        {
            if (nextSegment.type == type) return;
            nextSegment = SegmentSettings.Default(type);
            NotifySegmentsChanged();
        }

        public void SyncConnector()
        {
            anchors.RemoveAll(a => a == null);
            // A loop can't stay closed with no anchors to close it.
            if (anchors.Count == 0) closed = false;

            m_Points.Clear();
            // Point order is fixed: entry at index 0, exit at 1, anchors from 2. StartOf,
            // ConstrainAnchor and Settle all rely on it.
            if (stationEntry != null) m_Points.Add(stationEntry);
            if (stationExit != null) m_Points.Add(stationExit);
            m_Points.AddRange(anchors);

            foreach (Transform anchor in anchors) GetOrAddPiece(anchor);
            if (stationEntry != null) GetOrAddPiece(stationEntry);

            if (connector == null) return;
            connector.anchors = m_Points.ToArray();
            connector.closed = closed;
            connector.Rebuild();
        }

        private void NotifySegmentsChanged()
        {
            if (connector != null && connector.TryGetComponent(out TrackMeshBuilder meshBuilder))
                meshBuilder.MarkDirty();

            SegmentsChanged?.Invoke();
        }

        private float TangentScale => connector != null ? connector.tangentScale : 0.33f;

        private static TrackPiece GetOrAddPiece(Transform point)
        {
            if (!point.TryGetComponent(out TrackPiece piece)) piece = point.gameObject.AddComponent<TrackPiece>();
            return piece;
        }

        /// <summary>
        /// The rule for the segment that ends at this point, or null if the
        /// point has no piece.
        /// </summary>
        private static SegmentTypeInfo RuleEndingAt(Transform point)
        {
            return point != null && point.TryGetComponent(out TrackPiece piece)
                ? SegmentTypes.Get(piece.segment.type)
                : null;
        }

        /// <summary>
        /// What the grab transformer asks for when an anchor is moved.
        /// </summary>
        public Pose ConstrainAnchor(Transform anchor, Pose pose)
        {
            int index = m_Points.IndexOf(anchor);
            if (index < 2) return pose; // the station's own points aren't constrained

            int count = m_Points.Count;
            Transform start = m_Points[index - 1];
            Transform end = index + 1 < count ? m_Points[index + 1] : closed ? m_Points[0] : null;

            // Moving a segment separates it from its saved start: once it's
            // coupled its new start is its own, even if that just happens to be
            // where the saved one was.
            if (end != null && end.TryGetComponent(out TrackPiece endPiece)) endPiece.hasSavedStart = false;

            return SegmentConstraints.Constrain(
                pose, RuleEndingAt(anchor),
                new Pose(start.position, start.rotation),
                end == null ? null : RuleEndingAt(end),
                end == null ? default : new Pose(end.position, end.rotation),
                TangentScale);
        }

        /// <summary>
        /// Pulls neighbouring pieces' free ends along so every constrained
        /// segment keeps to its rule.
        /// </summary>
        private void Settle()
        {
            int count = m_Points.Count;
            // Example: entry, exit and three anchors give count 5; open runs i 1 to 3, closed also
            // does i 4, whose next wraps to the entry.
            int pieces = closed ? count : count - 1; // closed track has a wrap-around link; open track ends at the last piece

            // Starts at 1, so the entry-to-exit span through the station is never settled.
            for (int i = 1; i < pieces; i++)
            {
                Transform point = m_Points[i];
                Transform next = m_Points[(i + 1) % count];
                SegmentTypeInfo rule = RuleEndingAt(next);
                if (rule == null || !rule.Constrained) continue;

                bool pointFree = IsFree(point);
                bool nextFree = IsFree(next);

                if (pointFree) SetRotation(point, SegmentConstraints.ClampAngles(point.rotation, rule));
                if (nextFree) SetRotation(next, SegmentConstraints.ClampAngles(next.rotation, rule));

                // Which side moves: prefer pulling the next along the point,
                // else push the point toward the next. If neither is free,
                // nothing moves.
                if (nextFree)
                    SetPose(next, SegmentConstraints.ConstrainTo(
                        new Pose(next.position, next.rotation),
                        new Pose(point.position, point.rotation),
                        rule, true, TangentScale));
                else if (pointFree)
                    SetPose(point, SegmentConstraints.ConstrainTo(
                        new Pose(point.position, point.rotation),
                        new Pose(next.position, next.rotation),
                        rule, false, TangentScale));
            }
        }

        private bool IsFree(Transform point)
        {
            // Station points and anything not an anchor never move; a held anchor follows the hand
            // instead.
            if (point == stationEntry || point == stationExit || !anchors.Contains(point)) return false;
            return !(point.TryGetComponent(out UnityEngine.XR.Interaction.Toolkit.Interactables.XRGrabInteractable grab)
                && grab.isSelected);
        }

        private static void SetRotation(Transform point, Quaternion rotation)
        {
            // The thresholds skip tiny writes, which avoids marking transforms changed every
            // frame.
            if (Quaternion.Angle(point.rotation, rotation) > 0.01f) point.rotation = rotation;
        }

        private static void SetPose(Transform point, Pose pose)
        {
            if ((point.position - pose.position).sqrMagnitude > 1e-10f) point.position = pose.position;
            SetRotation(point, pose.rotation);
        }

        private void PlaceButtons()
        {
            Transform last = LastPiece;
            if (last == null) return;

            // Buttons face the player, so they shouldn't tilt with the arrow
            Quaternion level = LevelGrabTransformer.Flatten(last.rotation);
            Vector3 tail = last.position + last.forward * buttonDistance;
            // Half spacing on each side, so the add and remove buttons sit buttonSpacing apart,
            // centred on the tail.
            Vector3 side = level * Vector3.right * (buttonSpacing * 0.5f);

            if (m_Camera == null) m_Camera = Camera.main;

            bool editing = Editing;
            bool canAdd = editing && !closed;
            bool canRemove = editing && !closed && anchors.Count > 0;
            bool linkShown = editing && (closed || CanLink);

            if (SetVisible(addButton, canAdd))
                PlaceButton(addButton.transform, canRemove ? tail - side : tail);

            if (SetVisible(removeButton, canRemove))
                PlaceButton(removeButton.transform, tail + side);

            if (SetVisible(linkButton, linkShown))
            {
                // linkShown needs closed or CanLink; CanLink already requires stationEntry, while
                // closed alone relies on the entry having been present at link time.
                Vector3 joint = (last.position + stationEntry.position) * 0.5f;
                PlaceButton(linkButton.transform, joint + Vector3.up * linkHeight);
            }
        }

        private static bool SetVisible(TrackEndButton button, bool visible)
        {
            if (button == null) return false;
            if (button.gameObject.activeSelf != visible) button.gameObject.SetActive(visible);
            return visible;
        }

        private void PlaceButton(Transform button, Vector3 position)
        {
            button.position = position;
            if (m_Camera == null) return;

            // Face the player, but stay upright - the buttons are floating
            // in mid air, so tilting them would look broken
            Vector3 toward = m_Camera.transform.position - position;
            toward.y = 0f;
            if (toward.sqrMagnitude > 1e-6f)
                button.rotation = Quaternion.LookRotation(-toward, Vector3.up);
        }
    }
}
