/*
 * Moves a player box by hand rather than with a physics body. Each frame Update applies gravity,
 * moves the box with a BoxCast against the Scene layer, checks again whether it is airborne,
 * applies steering input to the speed used next frame, and centres the main camera on it. Input
 * arrives through events from LeftController and Controller, or through the public Movedirection,
 * Jump and Action methods. A separate coroutine runs every 0.1 s to exchange gases and heat with
 * the MainGame grid cell under the actor. It also applies damage, which shrinks an HP bar and
 * calls GameOver once HP reaches 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Actor : MonoBehaviour
{
    /// <summary>
    /// Gravity in units per second squared. It is added only while _insky, so a falling actor gains
    /// 5 units/s of downward speed per second.
    /// </summary>
    readonly Vector2 g = new Vector2(0, -5f);
    /// <summary>
    /// Width and height of the box used by every BoxCast and by the snapping in UpdateMove; half of
    /// each is the offset from a contact point to the centre.
    /// </summary>
    Vector2 RectSize = new Vector2(0.7f, 1.4f);
    int sceneLayer;
    public float MaxXSpeed = 4f;
    public float XSpeedA = 5;
    public float FrictionA = 5;
    public float MaxXSpeedInSky = 4f;
    public float MaxControllerSpeedInSky = 2;
    public float XSpeedAInSky = 3;

    /// <summary>
    /// Gap left between the box and a surface after snapping, and the distance CheckInSky probes
    /// downward; also the amount of 一氧化碳 requested on each gas tick.
    /// </summary>
    public const float MinFloat = 0.01f;

    public GameObject GouHuo;

    bool _insky;
    Vector2 currentSpeed;

    bool _enableController = true;

    float _movedirection;

    /// <summary>
    /// -1 marks that DelayUpdateWrap has not run yet, so its first tick uses a fixed dt of 0.1.
    /// </summary>
    float lastupdateTime = -1f;
    /// <summary>
    /// Jumps since the actor was last grounded; Update sets it back to 0 on every grounded frame.
    /// </summary>
    int jumpCount;
    public GameObject hpdamage;

    private void Start()
    {
        // NameToLayer gives a layer index; shifting 1 by it makes the single-bit mask that the
        // Physics2D casts expect.
        sceneLayer = 1 << LayerMask.NameToLayer("Scene");
        StartCoroutine(DelayUpdate());

        // The LeftController and Controller singletons must already exist when Start runs, or
        // these subscriptions throw.
        LeftController.instance.Move += Move;
        Controller.instance.JumpEvent += Jump;
        Controller.instance.FireEvent += MakeGouHuo;
    }

    private void Move(Vector2 dir)
    {
        Movedirection(dir.x);
    }

    public void Movedirection(float value)
    {
        // Dead zone: inputs between -0.2 and 0.2 count as no movement. Larger values are stored
        // unscaled, and UpdateController only looks at their sign.
        if (Mathf.Abs(value) < 0.2f)
        {
            _movedirection = 0;
            return;
        }
        _movedirection = value;
    }

    public void Jump()
    {
        // The count rises even for refused jumps, and Update resets it on the ground, so counts 1
        // to 3 jump and a fourth press before landing is ignored.
        jumpCount++;

        if (jumpCount > 3) return;

        var newspd = currentSpeed;
        // Vertical speed is set, not added, so a jump while falling cancels the fall completely.
        newspd.y = 5f;
        currentSpeed = newspd;       
    }

    public void Action()
    {
        MakeGouHuo();
    }


    void UpdateController()
    {
        // In the air, input only pushes speed toward ±MaxControllerSpeedInSky; a speed already
        // beyond that limit is kept, and no friction applies. Example: at 50 fps, 0.02 × 3 adds
        // 0.06 per frame, so reaching 2 from rest takes about 0.67 s.
        if (_insky)
        {
            if (_movedirection > 0)
            {
                var newspd = currentSpeed;
                if (newspd.x < MaxControllerSpeedInSky)
                {
                    newspd.x += Time.deltaTime * XSpeedAInSky;
                    newspd.x = Mathf.Min(newspd.x, MaxControllerSpeedInSky);
                }
                currentSpeed = newspd;
            }
            if (_movedirection < 0)
            {
                var newspd = currentSpeed;
                if (newspd.x > -MaxControllerSpeedInSky)
                {
                    newspd.x -= Time.deltaTime * XSpeedAInSky;
                    newspd.x = Mathf.Max(newspd.x, -MaxControllerSpeedInSky);
                }
                currentSpeed = newspd;
            }
        }
        else
        {
            bool moveit = false;
            if (_movedirection > 0)
            {
                var newspd = currentSpeed;
                // Moving against current momentum uses FrictionA as the turn-around rate;
                // otherwise XSpeedA accelerates. The Min against MaxXSpeed caps the result, so
                // with the defaults speed stops at 4.
                if (newspd.x < 0)
                {
                    newspd.x += Time.deltaTime * FrictionA;
                    newspd.x = Mathf.Min(newspd.x, MaxXSpeed);
                }
                else if (newspd.x < XSpeedA)
                {
                    newspd.x += Time.deltaTime * XSpeedA;
                    newspd.x = Mathf.Min(newspd.x, MaxXSpeed);
                }
                currentSpeed = newspd;
                moveit = true;
            }
            if (_movedirection < 0)
            {
                var newspd = currentSpeed;
                if (newspd.x > 0)
                {
                    newspd.x -= Time.deltaTime * FrictionA;
                    newspd.x = Mathf.Max(newspd.x, -MaxXSpeed);
                }
                else if (newspd.x > -XSpeedA)
                {
                    newspd.x -= Time.deltaTime * XSpeedA;
                    newspd.x = Mathf.Max(newspd.x, -MaxXSpeed);
                }
                currentSpeed = newspd;
                moveit = true;
            }
            // With no input on the ground, friction pulls speed toward zero, and the clamp stops
            // it from overshooting. Example: x = 0.05, dt 0.02 and FrictionA 5 give -0.05, which
            // is clamped to 0.
            if (!moveit)
            {
                if (currentSpeed.x < 0)
                {
                    currentSpeed.x += Time.deltaTime * FrictionA;
                    if (currentSpeed.x > 0)
                    {
                        currentSpeed.x = 0;
                    }
                }
                if (currentSpeed.x > 0)
                {
                    currentSpeed.x -= Time.deltaTime * FrictionA;
                    if (currentSpeed.x < 0)
                    {
                        currentSpeed.x = 0;
                    }
                }
            }
        }
    }

    void UpdateSpeed()
    {
        // Gravity acts only while airborne; on the ground the vertical speed stays whatever the
        // last floor hit or jump left. Falling speed is then capped at 10 units/s.
        if (_insky)
            currentSpeed += g * Time.deltaTime;

        //y方向限速
        currentSpeed.y = Mathf.Max(-10, currentSpeed.y);
    }

    RaycastHit2D[] downhitTest = new RaycastHit2D[10];

    void UpdateMove()
    {
        // Casts the box along the velocity for exactly this frame's travel distance.
        var normalized = currentSpeed.normalized;
        float dis = currentSpeed.magnitude * Time.deltaTime;

        var ray = Physics2D.BoxCast(transform.position, RectSize, 0, normalized, dis, sceneLayer);

        // With a free path the actor moves 90% of the frame displacement, so free movement runs at
        // 0.9 × currentSpeed.
        if (ray.collider == null)
        {
            var dmp = new Vector3(currentSpeed.x * Time.deltaTime * 0.9f, currentSpeed.y * Time.deltaTime * 0.9f);
            transform.position += dmp;

            return;
        }

        //踩到地面
        if (ray.normal.y > 0)
        {
            // Floor hit: step 90% of the way to the contact, then snap the centre half the box
            // height plus MinFloat above the hit point. Example: a hit at y 2 gives 2 + 0.7 + 0.01
            // = 2.71. The branches are separate ifs, so a sloped normal can run both a vertical
            // and a horizontal branch.
            Vector3 cv = (currentSpeed.normalized * ray.distance) * 0.9f;
            transform.position += cv;
            var tran = transform.position;
            tran.y = ray.point.y + RectSize.y / 2 + MinFloat;
            transform.position = tran;
            currentSpeed.y = 0;
            _insky = false;

            Debug.Log("HitFloor");
        }

        //撞到天花板
        if (ray.normal.y < 0)
        {
            // Ceiling hit: mirrors the floor case, leaving the top MinFloat below the hit and
            // zeroing upward speed; _insky stays set, so gravity resumes next frame.
            Vector3 cv = (currentSpeed.normalized * ray.distance) * 0.9f;
            transform.position += cv;
            var tran = transform.position;
            tran.y = ray.point.y - (RectSize.y / 2 + MinFloat);
            transform.position = tran;
            currentSpeed.y = 0;

            currentSpeed.y = currentSpeed.y / 2;

            Debug.Log("撞到了天花板");
        }

        //撞向右墙
        if (ray.normal.x < 0)
        {
            // A wall on the right: the centre goes half the width plus MinFloat (0.36 for the
            // default box) left of the hit, and horizontal speed drops to 0; the next branch
            // mirrors this for the left.
            Vector3 cv = (currentSpeed.normalized * ray.distance) * 0.9f;
            transform.position += cv;
            var tran = transform.position;
            tran.x = ray.point.x - (RectSize.x / 2 + MinFloat);
            transform.position = tran;
            currentSpeed.x = 0;
            Debug.Log("右边是墙");
        }
        if (ray.normal.x > 0)
        {
            Vector3 cv = (currentSpeed.normalized * ray.distance) * 0.9f;
            transform.position += cv;
            var tran = transform.position;
            tran.x = ray.point.x + (RectSize.x / 2 + MinFloat);
            transform.position = tran;
            currentSpeed.x = 0;

            Debug.Log("左边是墙");
        }
    }

    public void EnableController()
    {
        _enableController = true;
    }
    public void DisableController()
    {
        _enableController = false;
    }

    Coroutine o2;
    Coroutine co;
    Coroutine cool;
    /// <summary>
    /// Order matters. The move uses this frame's gravity-updated speed, the airborne check sees the
    /// new position, and input changes speed only for the next frame's move.
    /// </summary>
    private void Update()
    {
        UpdateSpeed();
        UpdateMove();
        // Grounded frames reset jumpCount, which re-arms Jump.
        _insky = CheckInSky();
        if (!_insky)
            jumpCount = 0;
        if (_enableController)
            UpdateController();


        // The camera follows on x and y but keeps its own z.
        var z = Camera.main.transform.localPosition;
        z.x = gameObject.transform.localPosition.x;
        z.y = gameObject.transform.localPosition.y;

        Camera.main.transform.localPosition = z;
    }
    public GameObject cooldamage;


    //持续实现的东西
    void DelayUpdateWrap()
    {
        // dt is the real time since the previous tick, normally close to 0.1 s because DelayUpdate
        // waits that long between calls.
        float ctime = Time.time;
        float dt = 0.1f;
        if (lastupdateTime == -1)
        {
            lastupdateTime = ctime;
        }
        else
        {
            dt = ctime - lastupdateTime;
            lastupdateTime = ctime;
        }

        // Nothing happens while the actor is outside the grid, where the lookup returns null.
        var mg = MainGame.Instance.GetMatterGridByWorldPosition(transform.position);
        if (mg != null)
        {
            //播放毒气
            float zygremove = mg.mg.RemoveGasMatter("一氧化碳", MinFloat);
            // The returned amount is compared with the MinFloat requested. Any other value shows
            // the 一氧化碳 indicator and deals (MinFloat − returned) × 100, which Damage multiplies by
            // 10 again.
            if (zygremove != MinFloat)
            {
                ShowDamageco();
                Damage((MinFloat - zygremove) * 100);
            }
            

            //受到的东西
            if (mg.mg.Temperature < 0)
            {
                // Any cell temperature below 0 costs dt × 10 HP per tick, about 1 HP every 0.1 s.
                ShowDamagecool();
                Damage(dt);
            }

            //自身吸收氧气
            //0.0032
            float removed = mg.mg.RemoveGasMatter("氧气", dt * 0.0032f);
            // The returned value is treated as the 氧气 still to take. It is passed to each cell of
            // the 3×3 block around the actor, centre included, until a call returns 0.
            if (removed > 0)
            {
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        var xmg = MainGame.Instance.GetMatterGridByWorldPosition(transform.position + new Vector3(i, j, 0));
                        if (xmg != null)
                        {
                            removed = xmg.mg.RemoveGasMatter("氧气", removed);
                            if (removed == 0)
                                break;
                        }
                    }
                    if (removed == 0)
                        break;
                }
            }

            //吸收的氧气转成二氧化碳
            float addco2 = (0.0032f * dt - removed) * 4.4f / 3.2f;
            // The 二氧化碳 added scales with the 氧气 actually taken: (0.0032 × dt − leftover) × 4.4 /
            // 3.2. Example: dt 0.1 with nothing left over gives 0.00032 × 1.375 = 0.00044, added
            // as gas at 37.
            if (addco2 > 0)
            {
                mg.mg.AddMatter(new Matter
                {
                    currentMatterState = Matter.MatterState.Gas,
                    Mass = addco2,
                    matterType = MatterTypeConfig.AllMatters["二氧化碳"],
                    Temperature = 37f
                });
            }

            // 氧气 still owed after the neighbours costs 10 × dt, which Damage turns into 100 × dt
            // HP (10 HP per 0.1 s tick).
            if (removed > 0)
            {
                ShowDamageo2();
                Damage(10f * dt);
            }

            // Every tick also passes 10 × dt to EnergyChange on the cell under the actor.
            mg.mg.EnergyChange(10 * dt);
        }
    }

    IEnumerator DelayUpdate()
    {
        while (true)
        {
            // Waiting first means the first tick runs 0.1 s after Start.
            yield return new WaitForSeconds(0.1f);
            DelayUpdateWrap();
        }
    }

    private void OnCollisionStay2D(Collision2D collisionInfo)
    {
    }

    private void OnCollisionEnter2D(Collision2D collisionInfo)
    {
        // Only logs which side was hit; blocking and snapping come from the casts in UpdateMove.
        if (collisionInfo.relativeVelocity.x < 0)
        {
            Debug.Log("CollisionRightWall");
        }
        if (collisionInfo.relativeVelocity.x > 0)
        {
            Debug.Log("CollisionLeftWall");
        }
        Debug.Log(collisionInfo.gameObject.name);
        Debug.Log(collisionInfo.relativeVelocity);
    }

    bool CheckInSky()
    {
        // Rising always counts as airborne, so the ground probe cannot cancel a jump that starts
        // on the ground. Otherwise the actor is airborne only if a MinFloat box cast straight down
        // finds no Scene collider.
        if (currentSpeed.y > 0)
            return true;
        if (Physics2D.BoxCast(transform.position, RectSize, 0, Vector2.down, MinFloat, sceneLayer).collider == null)
            return true;
        return false;
    }

    public void MakeGouHuo()
    {
        // Placed only while grounded and at heights up to 5; above that, MainGame shows its tip
        // instead.
        if (_insky)
        {
            return;
        }

        if (transform.position.y > 5)
        {
            //给他提示
            MainGame.Instance.ShowChengGuanTip();
            return;
        }

        //生成火炬
        var o = Instantiate(GouHuo);
        o.transform.localPosition = this.transform.position;

        var gouhuo = o.GetComponent<GouHuo>();

        // The int casts truncate toward zero, so a position of (3.8, 2.9) passes cell (3, 2).
        var x = (int)transform.position.x;
        var y = (int)transform.position.y;

        gouhuo.SetPosition(x, y);
    }

    float maxHP = 1000;
    float _currentHP = 1000;
    public GameObject yiyanghuatanDamage;
    public GameObject noO2damage;

    public void Damage(float hp)
    {
        // Every amount is multiplied by 10 before it is subtracted, and HP is clamped at 0.
        // GameOver is called on every damage call once HP is 0, not just the first.
        hp *= 10;
        this._currentHP -= hp;
        this._currentHP = Mathf.Max(0, this._currentHP);

        if (this._currentHP <= 0f)
        {
            MainGame.Instance.GameOver();
        }

        var sizez = hpdamage.transform.localScale;

        // The bar's x scale is the HP fraction of 50, shifted left by the lost width over 16.
        // Example: 500 of 1000 HP gives scale 25 and x = -(50 − 25)/16 = -1.5625.
        sizez.x = this._currentHP / maxHP * 50;
        hpdamage.transform.localScale = sizez;
        var npos = hpdamage.transform.localPosition;
        npos.x = -(50 - sizez.x) / 16;        
        hpdamage.transform.localPosition = npos;
    }

    public void ShowDamageo2()
    {
        // Restarting the coroutine keeps the indicator visible for 0.8 s after the latest hit,
        // instead of letting an older timer hide it early.
        if (o2 != null)
            StopCoroutine(o2);
        o2 = StartCoroutine(sdo2());
    }

    IEnumerator sdo2()
    {
        noO2damage.SetActive(true);
        yield return new WaitForSeconds(0.8f);
        noO2damage.SetActive(false);
    }

    public void ShowDamageco()
    {
        if (co != null)
            StopCoroutine(co);
        co = StartCoroutine(sdco());
    }

    IEnumerator sdco()
    {
        this.yiyanghuatanDamage.SetActive(true);
        yield return new WaitForSeconds(0.8f);
        yiyanghuatanDamage.SetActive(false);
    }

    public void ShowDamagecool()
    {
        if (cool != null)
        {
            StopCoroutine(cool);
        }
        cooldamage.SetActive(true);
        cool = StartCoroutine(sdcool());
    }

    IEnumerator sdcool()
    {
        yield return new WaitForSeconds(0.8f);
        this.cooldamage.SetActive(false);
    }
    
}
