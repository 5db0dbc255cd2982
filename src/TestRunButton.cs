using TMPro;
using UnityEngine;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// Starts and stops the test train.
    ///
    /// Touch the cap and the train starts; touch it again and it stops.
    /// The cap flips green and red to show which way the next touch goes,
    /// and the floating label turns to face you.
    /// </summary>
    [RequireComponent(typeof(TrackEndButton))]
    public class TestRunButton : MonoBehaviour
    {
        public TrackTrain train;

        [Tooltip("Renderer recolored to show what the button will do.")]
        public Renderer cap;

        public Material startMaterial;
        public Material stopMaterial;

        [Tooltip("Floating label that turns to face the player.")]
        public TMP_Text label;

        [Tooltip("How far the cap dips when pressed, in meters.")]
        public float pressDepth = 0.0025f;

        [Tooltip("How long the cap stays down after a press, in seconds.")]
        public float pressTime = 0.15f;

        private TrackEndButton m_Button;
        private Vector3 m_CapRest;

        // Counts down from pressTime; while it's above zero the cap is held down
        private float m_PressTimer;

        private Camera m_Camera;

        private void Awake()
        {
            m_Button = GetComponent<TrackEndButton>();
            // The rest position is captured once here, so the cap must sit at rest when the
            // component wakes; Update offsets from this every frame.
            if (cap != null) m_CapRest = cap.transform.localPosition;
        }

        private void OnEnable()
        {
            m_Button.Pressed += OnPressed;
            if (train != null)
            {
                train.RunningChanged += Refresh;
                // Syncs the cap and label to the train's current state, since a run may have
                // started or stopped while this was disabled.
                Refresh(train.IsRunning);
            }
        }

        private void OnDisable()
        {
            m_Button.Pressed -= OnPressed;
            if (train != null) train.RunningChanged -= Refresh;
        }

        private void OnPressed()
        {
            if (train != null) train.ToggleRun();
            // Only restarts the dip timer; the colour and text change through RunningChanged, not
            // here.
            m_PressTimer = pressTime;
        }

        private void Update()
        {
            if (cap != null)
            {
                // Keeps counting below zero when idle, which is harmless because only the sign is
                // read.
                m_PressTimer -= Time.deltaTime;
                float depth = m_PressTimer > 0f ? pressDepth : 0f;
                cap.transform.localPosition = m_CapRest + Vector3.down * depth;
            }

            // Face the label toward the player, staying upright
            if (label != null)
            {
                if (m_Camera == null) m_Camera = Camera.main;
                if (m_Camera != null)
                {
                    Vector3 fromCamera = label.transform.position - m_Camera.transform.position;
                    // Flattening to the horizontal keeps the label upright; the length check skips
                    // the frame when the camera is straight above or below it.
                    fromCamera.y = 0f;
                    if (fromCamera.sqrMagnitude > 1e-6f)
                        label.transform.rotation = Quaternion.LookRotation(fromCamera, Vector3.up);
                }
            }
        }

        private void Refresh(bool running)
        {
            if (cap != null)
            {
                // The cap shows the next action: while running it turns to the stop material,
                // otherwise the start one.
                Material mat = running ? stopMaterial : startMaterial;
                if (mat != null) cap.sharedMaterial = mat;
            }
            if (label != null)
            {
                label.text = running ? "STOP" : "START";
                label.color = running ? new Color(1f, 0.35f, 0.3f) : new Color(0.4f, 1f, 0.45f);
            }
        }
    }
}
