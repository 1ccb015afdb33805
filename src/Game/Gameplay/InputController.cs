using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// Moves the player's character controller from the movement axes and turns the horizontal look
    /// transform from the look axis, each while its control is on.
    /// </summary>
    public class InputController : BaseBehaviour
    {
        [SerializeField] private CharacterController m_Character;
        [SerializeField] private GameObject m_MovementControls;
        [SerializeField] private float m_LookSpeed = 120f;

        private bool m_IsMovementEnabled = true;
        private bool m_IsLookEnabled = true;
        private Transform m_HorizontalLookTransform;

        public float MovementSpeed { get; private set; }

        #region Public Methods

        public void EnableMovementControl(bool enable, bool affectControlVisibility)
        {
            m_IsMovementEnabled = enable;

            // Enabling always shows the controls; disabling hides them only when asked.
            if ((enable || affectControlVisibility) && m_MovementControls != null) m_MovementControls.SetActive(enable);
        }

        public void EnableLookControl(bool enable)
        {
            m_IsLookEnabled = enable;
        }

        public void SetMovementSpeed(float speed)
        {
            MovementSpeed = speed;
        }

        public void SetHorizontalLookTransform(Transform lookTransform)
        {
            m_HorizontalLookTransform = lookTransform;
        }

        #endregion

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (m_Character == null) return;

            if (m_IsMovementEnabled)
            {
                var body = m_Character.transform;
                var direction = body.right * Input.GetAxis("Horizontal") + body.forward * Input.GetAxis("Vertical");
                // Limited to length 1, so diagonal input is no faster than straight input.
                m_Character.Move(Vector3.ClampMagnitude(direction.To2D(), 1f) * MovementSpeed * Time.deltaTime);
            }

            if (m_IsLookEnabled)
            {
                // Until the player sets one, the look turns the character itself.
                var look = m_HorizontalLookTransform != null ? m_HorizontalLookTransform : m_Character.transform;
                look.rotation = Quaternion.AngleAxis(Input.GetAxis("Mouse X") * m_LookSpeed * Time.deltaTime, Vector3.up) * look.rotation;
            }
        }
    }
}
