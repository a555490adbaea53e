/*
 * Turns touch, mouse and keyboard input into movement, aiming and firing commands for one
 * player-controlled character, and keeps the camera, respawn overlay and bush transparency in step
 * with it. Start stores a static instance, picks a DPI scale and ground plane, gathers the bush
 * markers and schedules refresh_bush on a repeating timer. cam_con_get_cha binds the character and
 * builds state_all, which refresh_bush walks to fade bushes and mark players as in a bush or
 * hidden. Each FixedUpdate updates the super meter, reads input through the mouse scheme, the
 * twin-joystick scheme or the single-joystick scheme, pushes move_dir and issuper to the character
 * and moves the camera anchor. The aim methods clamp a target to attack or super range and show a
 * marker, and the release methods send the command unless the battle has ended.
 */
using UnityEngine;

public class cam_con : MonoBehaviour
{
    /// <summary>
    /// Minimum (x) and maximum (y) world x for the camera anchor; FixedUpdate clamps the
    /// character's x into this range.
    /// </summary>
    public Vector2 boundx = new Vector2(-10, 10);
    /// <summary>
    /// Minimum (x) and maximum (y) world z for the camera anchor, applied the same way as boundx.
    /// </summary>
    public Vector2 boundz = new Vector2(-20, 20);
    public cha_con cha_con;
    public aim_mark_con aim_mark_con;
    public GameObject reborn_mask;
    public UILabel reborn_time_label;
    public Transform cam_pos;
    public Vector3 aim_dir;
    public Vector3 move_dir;
    public Camera cam;
    /// <summary>
    /// Current world aim point, set by the right stick or by raycasting the mouse onto ground.
    /// </summary>
    public Vector3 aim_pos;
    /// <summary>
    /// Horizontal plane that mouse rays are cast against to find a ground point.
    /// </summary>
    public Plane ground;
    /// <summary>
    /// Screen position where the current mouse press began, used to tell a tap from a drag.
    /// </summary>
    public Vector3 click_pos;
    /// <summary>
    /// Mouse press state: 0 idle, 1 pressed but not dragged (a tap moves the character), 2 aim drag
    /// (release attacks or fires the super), 3 pressed while issuper differed from cache_super, so
    /// release sends nothing unless a drag turns it into 2.
    /// </summary>
    public int click_mode;
    public bool issuper;
    public block_mark[] bush_all;
    public state_con[] state_all;
    public int tid;
    public int tidshow;
    /// <summary>
    /// Copied from the bound character's state_con so code reading the statics sees the local
    /// player's ids.
    /// </summary>
    public static int player_id;
    public static int team_id;
    public GameObject blood_owner;
    public GameObject blood_enemy;
    public GameObject blood_heal;
    /// <summary>
    /// Static handle to the instance, assigned in Start.
    /// </summary>
    public static cam_con cc;
    /// <summary>
    /// Screen height divided by width, used to set the camera distance in refresh_bush.
    /// </summary>
    private float sr;
    public Transform left_joy_diban;
    public Transform left_joy_point;
    public Transform right_joy_diban;
    public Transform right_joy_point;
    public UISprite super_show;
    public UISprite super_button;
    public Vector2 left_org;
    public Vector2 left_dir;
    public float left_length;
    /// <summary>
    /// fingerId that owns the left (or single) stick; -1 means the stick is free for a new touch.
    /// </summary>
    public int left_fid = -1;
    public Vector2 right_org;
    public Vector2 right_dir;
    public float right_length;
    /// <summary>
    /// fingerId that owns the right aim stick; -1 means free.
    /// </summary>
    public int right_fid = -1;
    /// <summary>
    /// Becomes 1 once the right stick passes the aim threshold during a touch, so the origin snap
    /// runs only once per touch.
    /// </summary>
    public int aim_active;
    /// <summary>
    /// DPI scale applied to joystick dead zones and thresholds.
    /// </summary>
    public float screen_multi;
    /// <summary>
    /// Snapshot of issuper taken only while no mouse press is in progress.
    /// </summary>
    public bool cache_super;
    // Start is called before the first frame update
    void Start()
    {
        // Other objects reach this controller through the static cc.
        cc = this;
        #region 计算屏幕系数
        // An unknown DPI (0) and 480 DPI both keep a scale of 1; any other DPI is divided by
        // 320.1, so 400 DPI gives about 1.25.
        screen_multi = 1;
        if (Screen.dpi != 0)
        {
            if (Screen.dpi == 480) screen_multi = 1;
            else screen_multi = Screen.dpi / 320.1f;
        }
        #endregion
        // Default ground height is 0.3; a character bound in the inspector moves the plane to 0.1
        // above its feet.
        ground = new Plane(Vector3.up, Vector3.up * 0.3f);
        if (cha_con)
        {
            ground = new Plane(Vector3.up, Vector3.up * (cha_con.transform.position.y + 0.1f));
        }
        // Objects tagged bush without a block_mark leave a null entry, which refresh_bush skips.
        GameObject[] bush_them = GameObject.FindGameObjectsWithTag("bush");
        bush_all = new block_mark[bush_them.Length];
        for (int i = 0; i < bush_them.Length; i++)
        {
            bush_all[i] = bush_them[i].GetComponent<block_mark>();
        }
        aim_mark_con = FindObjectOfType<aim_mark_con>();

        // For example a 1080 by 1920 portrait ratio gives 0.5625, and a landscape 1080 by 1920
        // screen gives 1.777.
        sr = (float)Screen.height / Screen.width;
        if (scene_manager.game_mode == (int)GameMode.fire_mode)
        {
            // Bush and vision refresh runs on a timer instead of every frame. Fire mode uses a
            // slower 0.12 s interval.
            InvokeRepeating("refresh_bush", 0.2f, 0.12f);
        }else
        {
            InvokeRepeating("refresh_bush", 0.2f, 0.1f);
        }
        // Parks the joystick graphics off screen and clears all input state before the first
        // frame.
        reset_control();
    }
    /// <summary>
    /// type 0 spawns the enemy number prefab, 1 the owner prefab and any other value the heal
    /// prefab; the clone is set up with dmg and pos before it is activated.
    /// </summary>
    public void show_blood(int dmg, Vector3 pos, int type)
    {
        GameObject bloodm;
        if (type == 0)
        {
            bloodm = Instantiate(blood_enemy, pos, blood_enemy.transform.rotation);
        }else if (type == 1)
        {
            bloodm = Instantiate(blood_owner, pos, blood_owner.transform.rotation);
        }
        else
        {
            bloodm = Instantiate(blood_heal, pos, blood_heal.transform.rotation);
        }
        blood_show bs = bloodm.GetComponent<blood_show>();
        bs.setup_blood(dmg, pos);
        bloodm.SetActive(true);
    }
    /// <summary>
    /// Binds the local character, enables its control and copies its team and player ids into the
    /// statics.
    /// </summary>
    public void cam_con_get_cha(cha_con cc)
    {
        cha_con = cc;
        cha_con.can_control = true;
        state_con ssc = cha_con.gameObject.GetComponent<state_con>();
        team_id = ssc.team_id;
        player_id = ssc.player_id;
        // state_all is rebuilt only here, from the Player-tagged objects present at bind time;
        // each needs state_con and ani_con components.
        GameObject[] player_them = GameObject.FindGameObjectsWithTag("Player");
        state_all = new state_con[player_them.Length];
        
        for (int i = 0; i < player_them.Length; i++)
        {
            state_con sc = player_them[i].GetComponent<state_con>();
            state_all[i] = sc;
            ani_con acc = sc.gameObject.GetComponent<ani_con>();
            acc.ani_setup_cha_mark();
        }
    }
    /// <summary>
    /// Runs on the InvokeRepeating timer rather than every frame; it first handles camera distance
    /// and the respawn overlay, then bush fading.
    /// </summary>
    public void refresh_bush()
    {
        if (cha_con)
        {
            if (cha_con.can_control)
            {
               // Camera height and distance grow with sr; with sr 0.5625 the local position is (0,
               // 27.44, -26.875).
               cam.transform.localPosition = new Vector3(0, 19 + sr * 15, -(19 + sr * 14));
                if (reborn_mask && reborn_mask.activeSelf)
                {
                    reborn_time_label.gameObject.SetActive(false);
                    reborn_mask.SetActive(false);
                }
            }
            else
            {
                // The respawn mask is never shown in fire mode or after the battle ends. In
                // those cases it is hidden if it is up.
                if (scene_manager.game_mode != (int)GameMode.fire_mode && !scene_manager.battle_end)
                {
                    if (reborn_mask && !reborn_mask.activeSelf)
                    {
                        reborn_mask.SetActive(true);
                        reborn_time_label.gameObject.SetActive(true);
                    }
                    // Countdown is 5.8 seconds minus time since death, rounded and floored at 0;
                    // 2.0 s after death shows 4, and after 5.8 s shows 0.
                    int ceil_ts = (int)Mathf.Round(5.8f - (Time.time - cha_con.state_con.dead_time));
                    if (ceil_ts < 0) ceil_ts = 0;
                    reborn_time_label.text = ceil_ts.ToString();
                }
                else if (reborn_mask && reborn_mask.activeSelf)
                {
                    reborn_time_label.gameObject.SetActive(false);
                    reborn_mask.SetActive(false);
                }
            }
        }
        if (cha_con)
        {
            #region 获取玩家阵营ID
            // Ids are re-read every tick so the statics follow the bound character's current
            // state.
            team_id = cha_con.state_con.team_id;
            player_id = cha_con.state_con.player_id;
            #endregion
            #region bush_all is fog
            for (int i = 0; i < bush_all.Length; i++)
            {
                // Only bushes whose active renderer is enabled are faded.
                if (bush_all[i] && bush_all[i].bush_render[bush_all[i].bush_id].enabled)
                {
                    // Starts opaque at 1 and keeps the lowest alpha any player produces.
                    float bshow_v = 1;
                    for (int j = 0; j < state_all.Length; j++)
                    {
                        //////////////player pos to bush mark 
                        float dis_mj = simpedis(state_all[j].pos, bush_all[i].pos);
                        if (state_all[j].team_id == cha_con.state_con.team_id)
                        {
                            float ally_alpha = 1f;
                            // An ally inside its view range makes the bush see-through: alpha is
                            // 0.15 plus half the distance fraction, so range 4 at distance 2 gives
                            // 0.4, and it stays under 0.65 inside range.
                            if(dis_mj < state_all[j].data_con.cha_data.view_range)
                            {
                                ally_alpha = 0.15f + Mathf.Clamp(dis_mj * 0.5f / state_all[j].data_con.cha_data.view_range, 0, 0.85f);
                            }
                            if(bshow_v > ally_alpha)
                            {
                                bshow_v = ally_alpha;
                            }
                        }
                        else
                        {
                            float enemy_alpha = 1;
                            // An enemy lightens the bush only within 1.3 units and while its
                            // ani_con showtime is positive.
                            if (dis_mj < 1.3f && state_all[j].ani_con.showtime > 0)
                            {
                                enemy_alpha = 0.15f + Mathf.Clamp(dis_mj * 0.5f / 1.3f, 0, 0.85f);
                            }
                            if (bshow_v > enemy_alpha)
                            {
                                bshow_v = enemy_alpha;
                            }
                        }
                        // Any player within 0.7 of a bush marker is put into the in-bush state,
                        // ally or enemy.
                        if (dis_mj < 0.7f)
                        {
                            state_all[j].state_inbush();
                        }
                        if(state_all[j].team_id != cha_con.state_con.team_id)
                        {
                            // An enemy within 0.9 of a bush is hidden unless at least one ally,
                            // the local character included, has it inside that ally's view range.
                            if (dis_mj < 0.9f)
                            {
                                bool other_stand = false;
                                for (int l = 0; l < state_all.Length; l++)
                                {
                                    if (state_all[l].team_id == cha_con.state_con.team_id)
                                    {
                                        float dis_ml = simpedis(state_all[j].pos, state_all[l].pos);
                                        if(dis_ml < state_all[l].data_con.cha_data.view_range)
                                        {
                                            other_stand = true;
                                        }
                                    }
                                }
                                if (!other_stand)
                                {
                                    state_all[j].state_hide();
                                }
                            }
                        }
                    }
                    // Gray level and alpha both come from bshow_v, so a fuller fade also darkens
                    // the bush.
                    float cc = Mathf.Clamp(bshow_v, 0, 1);
                    bush_all[i].bush_render[bush_all[i].bush_id].material.color = new Color(cc, cc, cc, bshow_v);
                }
            }
            #endregion
        }
    }
    /// <summary>
    /// Returns the larger of the x and z gaps and ignores y; a (0,0,0) and b (3,5,-4) give 4.
    /// </summary>
    public float simpedis(Vector3 a, Vector3 b)
    {
        float c, d;
        if(a.x > b.x)
        {
            c = a.x - b.x;
        }
        else
        {
            c = b.x - a.x;
        }
        if(a.z > b.z)
        {
            d = a.z - b.z;
        }
        else
        {
            d = b.z - a.z;
        }
        if(c > d)
        {
            return c;
        }
        return d;
    }
    private void FixedUpdate()
    {
        if (cha_con)
        {
            // Meter fill is the fraction of super_charge collected so far.
            super_show.fillAmount = (float)cha_con.super_count / cha_con.data_con.cha_data.super_charge;
            // The super button shows only when the meter is full; while a super is armed it turns
            // red and grows to 1.2 scale.
            if(cha_con.super_count >= cha_con.data_con.cha_data.super_charge)
            {
                if(super_button.gameObject.activeSelf == false)
                {
                  super_button.gameObject.SetActive(true);
                }
                if (issuper)
                {
                    super_button.color = Color.red;
                    super_button.transform.localScale = Vector3.one * 1.2f;
                }else
                {
                    super_button.color = Color.white;
                    super_button.transform.localScale = Vector3.one;
                }
            }
            else
            {
                if (super_button.gameObject.activeSelf)
                {
                    super_button.gameObject.SetActive(false);
                }
            }
            // Desktop builds always use the mouse scheme plus keyboard axes for movement, turned
            // into camera space.
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                pc_and_tap_control();
                move_dir = cam.transform.TransformDirection(new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical")));
            }
            else
            {
                // Control setting 0 uses twin sticks, 1 tap-and-drag and 2 a single movement
                // stick; any other value reads no touch input.
                if (bs_class.player_data.player_settings.control == 0)
                {
                    due_joystick_control();
                }
                else if (bs_class.player_data.player_settings.control == 1)
                {
                    pc_and_tap_control();
                }else if(bs_class.player_data.player_settings.control == 2)
                {
                    single_joystick_control(1);
                }
            }
            // After the battle ends the character keeps receiving a zero move direction.
            if (!scene_manager.battle_end)
            {
                cha_con.move_dir = move_dir;
            }
            else
            {
                cha_con.move_dir = Vector3.zero;
            }
            cha_con.issuper = issuper;
            // The camera anchor follows the character on x and z within the bounds, at y 0.
            if (cha_con.can_control)
                cam_pos.position = new Vector3(Mathf.Clamp(cha_con.transform.position.x, boundx.x, boundx.y), 0, Mathf.Clamp(cha_con.transform.position.z, boundz.x, boundz.y));
            else
            {
                // While the character cannot be controlled, an armed super is dropped and the
                // button hidden.
                issuper = false;
                if (super_button.gameObject.activeSelf)
                {
                    super_button.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // With no character bound, input state is cleared every tick.
            reset_control();
            if (super_button.gameObject.activeSelf)
            {
                super_button.gameObject.SetActive(false);
            }
        }
    }
    public void due_joystick_control()
    {
        //virtual joystick
        for(int i = 0;i < Input.touchCount; i++)
        {
            // A new touch in the left half, past a 5% edge margin, takes the free left stick; one
            // in the right half short of the right 5% margin takes the free right stick.
            if(Input.touches[i].phase == TouchPhase.Began)
            {
                if(Input.touches[i].position.x < Screen.width * 0.5f)
                {
                    if (Input.touches[i].position.x > Screen.width * 0.05f && left_fid == -1)
                    {
                        left_org = Input.touches[i].position;
                        left_dir = Vector2.zero;
                        left_fid = Input.touches[i].fingerId;
                    }
                }else if(Input.touches[i].position.x < Screen.width * (1 - 0.05f) && right_fid == -1)
                {
                    right_org = Input.touches[i].position;
                    right_dir = Vector2.zero;
                    right_fid = Input.touches[i].fingerId;
                }
            }
            if (Input.touches[i].fingerId == left_fid)
            {
                // A zero origin marks the stick as inactive.
                if (left_org != Vector2.zero)
                {
                    left_length = Vector2.Distance(left_org, Input.touches[i].position);
                    // Outside a dead radius of 12% of screen height times screen_multi the origin
                    // drifts toward the finger, faster the further past the radius it is.
                    if (left_length / Screen.height > 0.12f * screen_multi)
                    {
                        left_org = Vector2.Lerp(left_org, Input.touches[i].position, Time.deltaTime * (left_length - Screen.height * 0.12f * screen_multi) * 0.02f);
                    }
                    left_dir = Input.touches[i].position - left_org;

                    // Screen pixels become UI units by taking the offset from screen centre over
                    // screen height times 1450; the knob sits a fixed 5% of height along the
                    // direction, so it shows direction, not strength.
                    left_joy_point.localPosition = new Vector3((((left_org + left_dir.normalized * 0.05f * Screen.height).x - Screen.width / 2) / Screen.height) * 1450, (((left_org + left_dir.normalized * 0.05f * Screen.height).y - Screen.height / 2) / Screen.height) * 1450, 0);
                    left_joy_diban.localPosition = new Vector3(((left_org.x - Screen.width / 2) / Screen.height) * 1450, ((left_org.y - Screen.height / 2) / Screen.height) * 1450, 0);

                    // Stick direction is mapped through the camera and normalized, so movement
                    // speed does not depend on how far the stick is pushed.
                    move_dir = cam.transform.TransformDirection(left_dir.x, 0, left_dir.y);
                    move_dir = move_dir.normalized;
                }
                // Lifting the finger clears movement, parks the graphics at -2000 and frees the
                // stick.
                if (Input.touches[i].phase == TouchPhase.Ended)
                {
                    left_org = Vector2.zero;
                    left_dir = Vector2.zero;
                    move_dir = Vector2.zero;
                    left_length = 0;
                    left_joy_diban.localPosition = new Vector3(-2000, -2000, 0);
                    left_joy_point.localPosition = left_joy_diban.localPosition;
                    left_fid = -1;

                }
            }
            else if (Input.touches[i].fingerId == right_fid)
            {
                if (right_org != Vector2.zero)
                {
                    right_length = Vector2.Distance(right_org, Input.touches[i].position);
                    // The right stick uses a wider 17% radius and half the drift rate of the left.
                    if (right_length / Screen.height > 0.17f * screen_multi)
                    {
                        right_org = Vector2.Lerp(right_org, Input.touches[i].position, Time.deltaTime * (right_length - Screen.height * 0.17f * screen_multi) * 0.01f);
                    }
                    // Aim direction eases toward the finger at 14 times the frame time, which
                    // smooths jitter.
                    right_dir = Vector2.Lerp(right_dir, Input.touches[i].position - right_org, Time.deltaTime * 14);

                    // From here right_length is a fraction of screen height instead of pixels.
                    right_length = right_length / Screen.height;


                    right_joy_point.localPosition = new Vector3((((right_org + right_dir.normalized * 0.06f * Screen.height).x - Screen.width / 2) / Screen.height) * 1450, (((right_org + right_dir.normalized * 0.06f * Screen.height).y - Screen.height / 2) / Screen.height) * 1450, 0);
                    right_joy_diban.localPosition = new Vector3(((right_org.x - Screen.width / 2) / Screen.height) * 1450, ((right_org.y - Screen.height / 2) / Screen.height) * 1450, 0);//1450 overScreen

                    // Aim distance is (right_length minus 0.016 times screen_multi), clamped to
                    // 0..1, times 50; with a scale of 1 and a length of 0.1 the point is 4.2 units
                    // out along the camera-relative direction.
                    aim_pos = cha_con.transform.position + cam.transform.TransformDirection(right_dir.normalized.x, 0, right_dir.normalized.y) * Mathf.Clamp(right_length - 0.016f * screen_multi, 0, 1) * 50;
                    // On the first frame past the 0.014 threshold the origin is pulled to 3% of
                    // screen height behind the finger, so the stick stays near the aim threshold.
                    if (right_length >= 0.014f * screen_multi)
                    {
                        if (aim_active == 0)
                        {
                            right_org = Input.touches[i].position - right_dir.normalized * (Screen.height * 0.03f * screen_multi);
                        }
                        aim_active = 1;
                        if (!issuper)
                        {
                            cam_attack_in_aim(aim_pos);
                        }
                        else
                        {
                            cam_super_in_aim(aim_pos);
                        }
                    }
                }
                // Releasing beyond the threshold fires an attack, or a super that then disarms; a
                // short release after aiming while a super is armed only disarms it.
                if (Input.touches[i].phase == TouchPhase.Ended)
                {
                    if (right_length > 0.014f * screen_multi)
                    {
                        if (!issuper)
                        {
                            cam_cha_attack(aim_pos);
                        }
                        else
                        {
                            cam_cha_super(aim_pos);
                            issuper = false;
                        }
                    }else
                    {
                        if(aim_active == 1 && issuper)
                        {
                            issuper = false;
                        }
                    }
                    aim_active = 0;
                    aim_pos = cha_con.transform.position;
                    right_org = Vector2.zero;
                    right_dir = Vector2.zero;
                    right_length = 0;
                    right_joy_diban.localPosition = new Vector3(-2000, -2000, 0);
                    right_joy_point.localPosition = right_joy_diban.localPosition;
                    right_fid = -1;
                }
            }
        }
        // With no touches at all, both sticks are fully reset.
        if(Input.touchCount == 0)
        {
            reset_control();
        }
    }
    /// <summary>
    /// Clears both sticks and aim state and moves all four joystick graphics to -2000, off screen.
    /// </summary>
    public void reset_control()
    {
        aim_active = 0;
        left_org = Vector2.zero;
        left_dir = Vector2.zero;
        right_org = Vector2.zero;
        right_dir = Vector2.zero;
        move_dir = Vector2.zero;
        aim_dir = Vector2.zero;
        right_joy_diban.localPosition = new Vector3(-2000, -2000, 0);
        right_joy_point.localPosition = right_joy_diban.localPosition;
        left_joy_diban.localPosition = new Vector3(-2000, -2000, 0);
        left_joy_point.localPosition = right_joy_diban.localPosition;
        left_fid = -1;
        right_fid = -1;
    }
    /// <summary>
    /// Uses one stick for movement only; any touch away from the 5% side margins can claim it.
    /// </summary>
    public void single_joystick_control(int side)
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.touches[i].phase == TouchPhase.Began)
            {
                if (Input.touches[i].position.x > Screen.width * 0.05f)
                {
                    if (Input.touches[i].position.x < Screen.width * (1 - 0.05f) && left_fid == -1)
                    {
                        left_org = Input.touches[i].position;
                        left_dir = Vector2.zero;
                        left_fid = Input.touches[i].fingerId;
                    }
                }
            }
            if (Input.touches[i].fingerId == left_fid)
            {
                if (left_org != Vector2.zero)
                {
                    left_length = Vector2.Distance(left_org, Input.touches[i].position);
                    // The dead radius here is 12% of screen height and is not scaled by
                    // screen_multi.
                    if (left_length / Screen.height > 0.12f)
                    {
                        left_org = Vector2.Lerp(left_org, Input.touches[i].position, Time.deltaTime * (left_length - Screen.height * 0.12f) * 0.02f);
                    }
                    left_dir = Input.touches[i].position - left_org;

                    left_joy_point.localPosition = new Vector3((((left_org + left_dir.normalized * 0.05f * Screen.height).x - Screen.width / 2) / Screen.height) * 1450, (((left_org + left_dir.normalized * 0.05f * Screen.height).y - Screen.height / 2) / Screen.height) * 1450, 0);
                    left_joy_diban.localPosition = new Vector3(((left_org.x - Screen.width / 2) / Screen.height) * 1450, ((left_org.y - Screen.height / 2) / Screen.height) * 1450, 0);

                    move_dir = cam.transform.TransformDirection(left_dir.x, 0, left_dir.y);
                    move_dir = move_dir.normalized;
                }
                if (Input.touches[i].phase == TouchPhase.Ended)
                {
                    left_org = Vector2.zero;
                    left_dir = Vector2.zero;
                    move_dir = Vector2.zero;
                    left_length = 0;
                    left_joy_diban.localPosition = new Vector3(-2000, -2000, 0);
                    left_joy_point.localPosition = left_joy_diban.localPosition;
                    left_fid = -1;
                }
            }
        }
        if (Input.touchCount == 0)
        {
            reset_control();
        }
    }
    /// <summary>
    /// A press that stays put until release moves the character to the ground point; a press that
    /// drags far enough becomes an aim that attacks or fires the super on release.
    /// </summary>
    public void pc_and_tap_control()
    {
        if (Input.GetMouseButtonDown(0))
        {
            click_pos = Input.mousePosition;
            // If issuper changed since the last idle snapshot, the press starts in mode 3 so its
            // release does not send a move.
            if (cache_super == issuper)
            {
                click_mode = 1;
            }
            else
            {
                click_mode = 3;
            }
        }
        if (Input.GetMouseButton(0))
        {
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            float _d;
            // A press becomes an aim drag once the cursor moves more than 5% of screen width and
            // the ground point under it is more than 0.3 from the character.
            if (Vector3.Distance(click_pos, Input.mousePosition) > Screen.width * 0.05f && ground.Raycast(ray, out _d) && simpedis(ray.GetPoint(_d), cha_con.transform.position) > 0.3f)
            {
                click_mode = 2;
            }
            if (click_mode == 2)
            {
                if (ground.Raycast(ray, out _d))
                {
                    aim_pos = ray.GetPoint(_d);
                    if (!issuper)
                    {
                        cam_attack_in_aim(aim_pos);
                    }
                    else
                    {
                        cam_super_in_aim(aim_pos);
                    }
                }
            }
        }
        // Release raycasts once more so the command uses the final cursor point; mode resets to 0
        // even when the ray misses.
        if (Input.GetMouseButtonUp(0))
        {
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            float _d;
            if (ground.Raycast(ray, out _d))
            {
                aim_pos = ray.GetPoint(_d);
                if (click_mode == 1)
                {
                    if (cache_super == issuper)
                    {
                        cam_cha_go(aim_pos);
                    }
                }
                else if (click_mode == 2)
                {
                    if (!issuper)
                    {
                        cam_cha_attack(aim_pos);
                    }
                    else
                    {
                        cam_cha_super(aim_pos);
                        issuper = false;
                    }
                }
            }
            click_mode = 0;
        }
        // cache_super is only refreshed between presses, which lets a press detect a super toggle.
        if (click_mode == 0)
        {
            cache_super = issuper;
        }
    }
    /// <summary>
    /// Flips whether the next aim and release use the super instead of the basic attack.
    /// </summary>
    public void change_super()
    {
        issuper = !issuper;
    }
    /// <summary>
    /// Clamps the point to attack_dis along the flat direction from the character and shows the
    /// marker; action type 1 means the attack is ready, 0 that it is not.
    /// </summary>
    public void cam_attack_in_aim(Vector3 p)
    {
        if (aim_mark_con && cha_con && cha_con.can_control)
        {
            Vector3 aim_xz = p - cha_con.transform.position;
            aim_xz.y = 0;
            aim_xz = aim_xz.normalized;
            // Range is checked with full 3D distance, but the clamped point is placed along the
            // flattened direction.
            if (Vector3.Distance(p, cha_con.transform.position) > cha_con.data_con.cha_data.attack_dis)
            {
                p = cha_con.transform.position + aim_xz * cha_con.data_con.cha_data.attack_dis;
            }
            int action_type = 0;
            if (cha_con.can_attack())
            {
                action_type = 1;
            }
            aim_mark_con.show_aim_mark(cha_con.data_con.attack_aim_data.type, cha_con.data_con.attack_aim_data.hittype, cha_con.data_con.attack_aim_data.width, cha_con.data_con.cha_data.attack_dis, cha_con.data_con.cha_data.attack_angel + cha_con.data_con.cha_data.attack_bullet_angel, p, aim_xz, cha_con.transform.position, action_type);
        }
    }
    /// <summary>
    /// Same as cam_attack_in_aim but uses super range, super aim data and action type 2 when the
    /// super is ready.
    /// </summary>
    public void cam_super_in_aim(Vector3 p)
    {
        if (aim_mark_con && cha_con && cha_con.can_control)
        {
            Vector3 aim_xz = p - cha_con.transform.position;
            aim_xz.y = 0;
            aim_xz = aim_xz.normalized;
            if (Vector3.Distance(p, cha_con.transform.position) > cha_con.data_con.cha_data.super_dis)
            {
                p = cha_con.transform.position + aim_xz * cha_con.data_con.cha_data.super_dis;
            }
            int action_type = 0;
            if (cha_con.can_super())
            {
                action_type = 2;
            }
            aim_mark_con.show_aim_mark(cha_con.data_con.super_aim_data.type, cha_con.data_con.super_aim_data.hittype, cha_con.data_con.super_aim_data.width, cha_con.data_con.cha_data.super_dis, cha_con.data_con.cha_data.super_angel + cha_con.data_con.cha_data.super_bullet_angel, p, aim_xz, cha_con.transform.position, action_type);
        }
    }
    /// <summary>
    /// Returns the nearest NavMesh point within 3 units on any area, or the input point when none
    /// is found.
    /// </summary>
    public Vector3 find_stand_pos(Vector3 pos)
    {
        UnityEngine.AI.NavMeshHit nh;
        Vector3 nm = pos;
        if (UnityEngine.AI.NavMesh.SamplePosition(pos, out nh, 3.0f, -1))
        {
            nm = nh.position;
        }
        return nm;
    }
    /// <summary>
    /// Sends a move order unless the battle has ended.
    /// </summary>
    public void cam_cha_go(Vector3 pos)
    {
        if (!scene_manager.battle_end)
        {
            cha_con.cha_go(pos);
        }
    }
    /// <summary>
    /// Clamps the target to attack range before sending the attack.
    /// </summary>
    public void cam_cha_attack(Vector3 p)
    {
        Vector3 aim_xz = p - cha_con.transform.position;
        aim_xz.y = 0;
        aim_xz = aim_xz.normalized;
        if (Vector3.Distance(p, cha_con.transform.position) > cha_con.data_con.cha_data.attack_dis)
        {
            p = cha_con.transform.position + aim_xz * cha_con.data_con.cha_data.attack_dis;
        }
        // For character id 10 the target is nudged 0.3 units toward the nearest NavMesh point; if
        // the point is already on the mesh the direction is zero and nothing moves.
        if (cha_con.data_con.net_cha_data.cha_id == 10)
        {
            Vector3 sp = find_stand_pos(p);
            aim_xz = sp - p;
            aim_xz = aim_xz.normalized;
            p = p + aim_xz * 0.3f;
        }
        if (!scene_manager.battle_end)
        {
            cha_con.cha_attack(p);
        }
    }
    /// <summary>
    /// Clamps the target to super range and sends the super unless the battle has ended.
    /// </summary>
    public void cam_cha_super(Vector3 p)
    {
        Vector3 aim_xz = p - cha_con.transform.position;
        aim_xz.y = 0;
        aim_xz = aim_xz.normalized;
        if (Vector3.Distance(p, cha_con.transform.position) > cha_con.data_con.cha_data.super_dis)
        {
            p = cha_con.transform.position + aim_xz * cha_con.data_con.cha_data.super_dis;
        }
        if (!scene_manager.battle_end)
        {
            cha_con.cha_super(p);
        }
    }
}
