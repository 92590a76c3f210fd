/*
 * On-screen joystick driven by touches, the left mouse button or the keyboard axes, reporting a
 * direction through Move. ProcessTouch binds one finger inside this object's rect, centres the
 * background there, keeps the knob within a 145-unit radius and sends a unit direction, or zero
 * inside a dead zone. SetEnter and SetExit fade the graphics on state changes, and Update returns
 * the background home 0.2 seconds after release.
 */
using UnityEngine;
using UnityEngine.UI;

//摇杆
public class LeftController : MonoBehaviour {
    public static LeftController instance = null;

    public RawImage CenterPoint;//摇杆中心
    public RawImage BG;//摇杆背景

    private float m_MaxRadius = 145;//摇杆移动最大半径

    /// <summary>
    /// -1 means no finger is bound; only one finger drives the stick at a time.
    /// </summary>
    private int moveFingerID = -1;//连接到摇杆的触碰对象ID

    public bool isFixCenter = true;//是否固定中心点

    public Vector2 MoveCenter;//摇杆的移动中心点（当max-=0时）相当于中心点

    private bool m_IsEntered;//摇杆是否在移动操作中 
    private bool m_enable = true;//摇杆功能是否启用

    public System.Action<Vector2> Move;//移动的时候反馈移动方向

    /// <summary>
    /// Holds whether the mouse button was down last frame, which turns mouse input into Began,
    /// Moved and Ended phases.
    /// </summary>
    private bool lastistouch = false;//上一帧是否发生点击操作

    //特殊效果
    public const float m_toOrgTime = 0.2f;//摇杆中心点会回归 原点的收到

    private bool m_inOrg;
    public float fingeUpTime;

    public Vector2 orgPos;
    void Awake() {
        instance = this;
    }

    // Use this for initialization
    void Start() {
        SetExit();
        orgPos = BG.rectTransform.position;
    }

    // Update is called once per frame
    void Update() {
        bool isinmove = false;
        UpdateInput(ref isinmove);
        // Runs once per release: m_inOrg blocks repeats until SetEnter clears it, and the
        // 0.2-second wait matches the window in which a new touch reuses the old centre.
        if (!m_IsEntered && !m_inOrg && Time.time > fingeUpTime + m_toOrgTime) {
            BG.rectTransform.position = orgPos;
            Debug.Log("BG.rectTransform.position " + BG.rectTransform.position.ToString());
            m_inOrg = true;
        }

        return;
    }

    private void UpdateInput( ref bool isinmove) {
        int _touchCount = Input.touchCount;
        for (int i = 0; i < _touchCount; i++) {
            Touch _touch = Input.GetTouch(i);
            ProcessTouch(_touch, ref isinmove);
        }

        // The mouse acts as a touch with the fixed id 9999: Began on the first held frame, Moved
        // on later ones.
        if (Input.GetMouseButton(0)) {
            Touch _touch = new Touch();
            _touch.position = Input.mousePosition;
            _touch.fingerId = 9999;
            if (!lastistouch) {
                _touch.phase = TouchPhase.Began;
                lastistouch = true;
            } else {
                _touch.phase = TouchPhase.Moved;
            }
            ProcessTouch(_touch, ref isinmove);
        }

        // Releasing the button sends one Ended touch, which frees the binding held by id 9999.
        if (lastistouch &&  !Input.GetMouseButton(0)) {
            Touch _touch = new Touch();
            _touch.position = Input.mousePosition;
            _touch.fingerId = 9999;
            _touch.phase = TouchPhase.Ended;
            ProcessTouch(_touch, ref isinmove);
            lastistouch = false;
        }

        // Keyboard axes are read only while the mouse is up, and Move is called on every such
        // frame, with zero when no key is pressed.
        if (!lastistouch) {
            //keyboard
            float x = 0;
            float y = 0;
            y = Input.GetAxis("Vertical");
            x = Input.GetAxis("Horizontal");

            if (x == 0 && y == 0) {
                SetExit();
            } else {
                SetEnter();
                Vector2 pos = new Vector2(x, y);
                // Diagonals are capped at length 1: (1, 1) becomes about (0.71, 0.71) before the
                // knob is placed at that fraction of the radius.
                if (pos.sqrMagnitude > 1) {
                    pos = pos.normalized;
                    x = pos.x;
                    y = pos.y;
                }
                CenterPoint.rectTransform.localPosition = (pos * m_MaxRadius);
            }

            if (Move != null) {
                Move(new Vector2(x, y));
            }
        }
    }

    private Vector2 GetScreenPosition(Vector2 inputposition) {
        float x = inputposition.x / Screen.width;
        float y = inputposition.y / Screen.height;
        return new Vector2(x, y);
    }

    private void ProcessTouch(Touch touch, ref bool isinmove) {
        //down
        if (!m_enable) {
            isinmove = false;
            return;
        }
        if (touch.phase == TouchPhase.Began && moveFingerID < 0) {
            RectTransform rect = base.GetComponent<RectTransform>();
            if (RectTransformUtility.RectangleContainsScreenPoint(rect, touch.position)) {
                // A touch within 0.2 seconds of the last release keeps the previous centre instead
                // of moving the background.
                if (Time.time > fingeUpTime + m_toOrgTime) {
                    MoveCenter = touch.position;

                    // Clamps the centre so the whole radius fits in the rect, scaled from a
                    // 1280-wide reference by Screen.width on both axes: with radius 145 on a
                    // 1920-wide screen the minimum is 217.5.
                    if (MoveCenter.x < m_MaxRadius * Screen.width / 1280f) {
                        MoveCenter.x = m_MaxRadius * Screen.width / 1280f;
                    }
                    if (MoveCenter.y < m_MaxRadius * Screen.width / 1280f) {
                        MoveCenter.y = m_MaxRadius * Screen.width / 1280f;
                    }
                    if (MoveCenter.x > (rect.rect.width - m_MaxRadius) * Screen.width / 1280f) {
                        MoveCenter.x = (rect.rect.width - m_MaxRadius) * Screen.width / 1280f;
                    }
                    if (MoveCenter.y > (rect.rect.height - m_MaxRadius) * Screen.width / 1280f) {
                        MoveCenter.y = (rect.rect.height - m_MaxRadius) * Screen.width / 1280f;
                    }
                    BG.rectTransform.position = MoveCenter;
                    Debug.Log("BG.rectTransform.position " + BG.rectTransform.position.ToString());
                }
                moveFingerID = touch.fingerId;
                SetEnter();
            }
        }
        //move
        if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) {
            if (touch.fingerId == moveFingerID) {
                // The knob follows the finger but stops at the radius; the reported direction is
                // zero within 10% of the radius (sqrMagnitude under 1% of R², so 14.5 units) and a
                // unit vector beyond that.
                Vector2 pos = touch.position - MoveCenter;
                if (pos.sqrMagnitude > m_MaxRadius * m_MaxRadius) {
                    pos = pos.normalized * m_MaxRadius;
                }
                CenterPoint.rectTransform.position = (MoveCenter + pos);
                if (pos.sqrMagnitude < m_MaxRadius * m_MaxRadius * 0.01f) {
                    pos = Vector2.zero;
                } else {
                    pos.Normalize();
                }

                if (Move != null) {
                    Move(pos);
                }
                if (pos.x != 0 || pos.y != 0) {
                    isinmove = true;
                } else {
                    isinmove = false;
                }
            }
        }
        //up
        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
            // Only the bound finger releases the stick: the time is recorded for the re-centre
            // delay, Move gets zero and the knob snaps back to the background.
            if (touch.fingerId == moveFingerID) {
                fingeUpTime = Time.time;
                moveFingerID = -1;
                if (Move != null) {
                    Move(Vector2.zero);
                }
                CenterPoint.rectTransform.position = (BG.rectTransform.position);
                SetExit();
            }
        }
    }

    /// <summary>
    /// The guard makes fades start only on a state change, not on every idle keyboard frame; the
    /// background fades to alpha 0.2 and the knob to 0.5.
    /// </summary>
    private void SetExit() {
        if (m_IsEntered) {
            BG.CrossFadeAlpha(m_toOrgTime, m_toOrgTime, false);
            CenterPoint.CrossFadeAlpha(0.5f, m_toOrgTime, false);
            CenterPoint.rectTransform.localPosition = Vector2.zero;
            m_IsEntered = false;
        }
    }

    private void SetEnter() {
        if (!m_IsEntered) {
            m_inOrg = false;
            m_IsEntered = true;
            BG.CrossFadeAlpha(1f, m_toOrgTime, false);
            CenterPoint.CrossFadeAlpha(1f, m_toOrgTime, false);
        }
    }

    /// <summary>
    /// Disabling acts like a release: the binding is dropped, Move gets zero and the stick exits;
    /// while disabled, ProcessTouch ignores all input.
    /// </summary>
    public void SetEnable(bool isOn) {
        m_enable = isOn;
        if (!isOn) {
            fingeUpTime = Time.time;
            moveFingerID = -1;
            if (Move != null) {
                Move(Vector2.zero);
            }
            CenterPoint.rectTransform.position = (BG.rectTransform.position);
            SetExit();
        }
    }

    public bool IsInMoving {
        get {
            return m_IsEntered;
        }
    }
}
