/*
 * Drives one character each frame: cha_data holds its stats, which data_con fills and cha_con
 * reads for speed, attack timing, ammo and super charge. While the character is controllable,
 * Update either moves it through the Rigidbody from joystick input (move_dir) or lets the
 * NavMeshAgent walk it to move_pos. The agent is switched off whenever the joystick or an attack
 * animation owns movement. For a locally owned netobj it eases toward positions echoed back and
 * writes velocity and super state into syc_data; for a remote copy it predicts position from the
 * received velocity and ping. cha_attack and cha_super spend ammo or charge behind can_attack and
 * can_super, and cha_dead and cha_reborn toggle control and the collider.
 */
using UnityEngine;
using UnityEngine.AI;
/// <summary>
/// Serializable, so Unity stores and shows this stat block as a field of data_con.
/// </summary>
[System.Serializable]
public class cha_data
{
    public float speed = 1.9f;
    /// <summary>
    /// max_hp, attack_damage and super_damage are overwritten by data_con.data_con_setup_cha from
    /// the base tables and levels; the other values keep these defaults unless set elsewhere.
    /// </summary>
    public int max_hp = 1500;
    public float view_range = 2;
    public float heal_time = 3;
    public float heal_amount = 0.13f;

    /// <summary>
    /// Seconds that Update needs to give back one of the three bullets.
    /// </summary>
    public float attack_reload_cd = 1.5f;
    public int attack_damage = 50;
    public float attack_dis = 8;
    public float attack_speed_bias;
    public float attack_speed = 8.5f;
    public float attack_life = 2.5f;
    /// <summary>
    /// attack_ani_time plus attack_cd is the least time between two attack starts, and reload only
    /// counts down after it, e.g. 1 + 0.7 = 1.7 s.
    /// </summary>
    public float attack_cd = 0.7f;
    public float attack_ani_time = 1f;
    public int attack_bullet_count = 1;
    public float attack_bullet_angel;
    public float attack_angel;
    public float attack_bullet_push_dis;
    public int attack_bullet_push_type;
    public float attack_bullet_push_time = 0.7f;
    public float attack_move_dis;
    public int attack_move_type;
    public int attack_move_break;
    public int attack_toxic_damage;
    public float attack_toxic_time;


    /// <summary>
    /// Points needed before a super can be used; cha_super_charge caps super_count at this value.
    /// </summary>
    public int super_charge = 50;
    public int super_damage = 100;
    public float super_dis = 8;
    public float super_speed_bias;
    public float super_life = 2.5f;
    public float super_speed = 9.2f;
    public float super_cd = 1.1f;
    public float super_ani_time = 1.2f;
    public int super_bullet_count = 1;
    public float super_bullet_angel;
    public float super_angel;
    public float super_bullet_push_dis = 1.5f;
    public int super_bullet_push_type;
    public float super_bullet_push_time = 5;
    public float super_move_dis;
    public int super_move_type;
    public int super_move_break;
    public int super_toxic_damage;
    public float super_toxic_time;
}

public class cha_con : MonoBehaviour
{
    /// <summary>
    /// Copied from cha_data.speed in Start, but Update builds final_speed from cha_data.speed
    /// directly.
    /// </summary>
    public float speed = 2.7f;
    public Vector3 move_dir;
    public Vector3 aim_dir;
    public Rigidbody rb;
    public ani_con ani_con;
    public NavMeshAgent agent;
    public Vector3 move_pos;
    /// <summary>
    /// Starts far in the past, so every Time.time - attack_start_time check passes on the first
    /// frames.
    /// </summary>
    public float attack_start_time = -99;
    public float attack_wait_time = 2;
    /// <summary>
    /// Window after an attack or super start during which movement does not turn the character, so
    /// the aim facing holds; it switches between the attack and super animation times.
    /// </summary>
    public float attack_ani_time = 1.2f;
    /// <summary>
    /// Starts false; in this code only cha_reborn sets it true, and cha_dead clears it.
    /// </summary>
    public bool can_control;
    public data_con data_con;
    public state_con state_con;
    public float final_speed;
    public netobj netobj;
    public Vector3 net_move_dir;
    /// <summary>
    /// Seconds a remote copy may still push itself with the received velocity; it only counts down
    /// in the remote branch of Update.
    /// </summary>
    public float net_control_time;



    /// <summary>
    /// Ammo between 0 and 3: cha_attack spends one and Update returns one per attack_reload_cd.
    /// </summary>
    public int bullet_count;
    public float bullet_cd_time;
    public bool issuper;
    Vector3 velocity_change;
    /// <summary>
    /// Filled by cha_super_charge and reset to 0 by cha_super.
    /// </summary>
    public int super_count;

    void Start()
    {
        // All components come from the same object; data_con has to be there, since speed is read
        // from it right away.
        rb = GetComponent<Rigidbody>();
        ani_con = GetComponent<ani_con>();
        agent = GetComponent<NavMeshAgent>();
        data_con = GetComponent<data_con>();
        speed = data_con.cha_data.speed;
        state_con = GetComponent<state_con>();

        // Each character starts with full ammo and an empty super.
        bullet_count = 3;
        super_count = 0;
    }

    void Update()
    {
        // Movement, agent and super-state work runs only while controllable, so a dead character
        // neither moves nor updates its super state.
        if (can_control)
        {
            rb.WakeUp();
            //计算移动速度
            if (state_con.slowtime > 0)
            {
                // A slow effect cuts speed to a third, e.g. 1.9 becomes about 0.63.
                final_speed = data_con.cha_data.speed * 0.33f;
            }
            else
            {
                final_speed = data_con.cha_data.speed;
            }
            //设置agent速度
            agent.speed = final_speed;
            //不是攻击后摇状态
            if (ani_con.in_ani_move == false)
            {
                // A squared length of 0.2 is a stick dead zone of about 0.45; input below it hands
                // movement to the agent.
                if (move_dir.sqrMagnitude > 0.2f)//走摇杆
                {
                    // Low drag lets the velocity set by cha_move carry the body; the other
                    // branches use drag 10 so the body stops quickly when it is not being driven.
                    rb.drag = 1;
                    move_pos = transform.position;
                    if(agent.enabled)
                    {
                        // Retargets the agent to where the character now stands before switching
                        // it off, so no stale destination stays set for when it comes back on.
                        agent.SetDestination(move_pos);
                        agent.enabled = false;
                    }
                    cha_move(final_speed, move_dir);
                    aim_dir = move_dir;
                    aim_dir.y = 0;
                    ani_con.ani_speed = 1;

                    // Turning is skipped during the attack window, so the facing that cha_attack
                    // or cha_super set toward the target holds.
                    if (Time.time - attack_start_time > attack_ani_time)
                    {

                        // A Dot below -0.5 means facing more than 120 degrees away; a Lerp between
                        // near-opposite vectors passes close to zero length, so a fixed 400
                        // degrees per second yaw is added first to break the tie.
                        if (Vector3.Dot(transform.forward, aim_dir) < -0.5)
                        {
                            transform.Rotate(Vector3.up * 400 * Time.deltaTime);
                        }
                        // The blend factor is deltaTime * 33, about 0.55 per frame at 60 fps, and
                        // Lerp clamps it to 1 on long frames.
                        transform.forward = Vector3.Lerp(transform.forward, aim_dir, Time.deltaTime * 33);
                    }
                }
                else//走agent
                {
                    // Clears input below the dead zone so it is not read again as movement.
                    move_dir = Vector3.zero;
                    rb.drag = 10;
                    if (agent.enabled == false)
                    {
                        agent.enabled = true;
                    }
                    // The same 0.2 squared threshold keeps a nearly stopped agent from playing the
                    // walk animation or turning the character.
                    if (agent.velocity.sqrMagnitude > 0.2f)
                    {
                        ani_con.ani_speed = 1;
                        if (Time.time - attack_start_time > attack_ani_time)
                        {
                            if (Vector3.Dot(transform.forward, agent.velocity.normalized) < -0.5)
                            {
                                transform.Rotate(Vector3.up * 400 * Time.deltaTime);
                            }
                            transform.forward = Vector3.Lerp(transform.forward, agent.velocity.normalized, Time.deltaTime * 33);
                        }
                    }
                }
            }
            else//攻击后摇状态
            {
                // While ani_con.in_ani_move is set, joystick and agent input are ignored; the
                // agent is parked at move_pos and switched off.
                rb.drag = 10;
                if (agent.enabled)
                {
                    agent.SetDestination(move_pos);
                    agent.enabled = false;
                }
            }
        

            // super_state is 0 while charging, 1 when ready and 2 when ready with issuper; the
            // owner also sends it out in p[4].
            if (super_count >= data_con.cha_data.super_charge)
            {
                if (issuper)
                {
                    ani_con.super_state = 2;//当前可以使用超大招，亮蓝色
                }
                else
                {
                    ani_con.super_state = 1;//可以使用大招
                }
            }
            else
            {
                ani_con.super_state = 0;//大招正在充能
            }
        }
        // Network sync runs only for networked, controllable characters; after battle_end the
        // character freezes in place.
        if (netobj && can_control)
        {
            if(scene_manager.battle_end == false)
            {
                //本地控制时向远端发送
                if (netobj.ismine)
                {
                    //检查坐标矫正更新
                    if (netobj.syc_data_back != null && Time.time - state_con.reborn_time > 1)
                    {
                        // p[1] and p[2] carry x and z in hundredths, e.g. 1234 becomes 12.34;
                        // height stays local.
                        Vector3 bpos = new Vector3(netobj.syc_data_back.p[1] * 0.01f, transform.position.y, netobj.syc_data_back.p[2] * 0.01f);
                        float cdis = Vector3.Distance(transform.position, bpos);
                        if (ani_con.in_ani_move == false)
                        {
                            // An error over 5 snaps the character; between 1.5 and 5 it eases
                            // faster as the error grows, e.g. cdis 3 gives t = deltaTime * 3;
                            // under 1.5 it is left alone.
                            if (cdis > 5)
                            {
                                transform.position = bpos;
                            }
                            else if (cdis > 1.5f)
                            {
                                transform.position = Vector3.Lerp(transform.position, bpos, Time.deltaTime * (cdis - 1.5f) * 2);
                            }
                        }
                    }
                    // Sends whichever velocity is moving the character: the agent's when pathing,
                    // otherwise the Rigidbody's.
                    if (agent.enabled == true)
                    {
                        net_move_dir = agent.velocity;
                    }
                    else
                    {
                        net_move_dir = rb.velocity;
                    }
                    // Velocity goes out as whole hundredths, e.g. 1.9 becomes 190.
                    netobj.syc_data.p[6] = (int)(Mathf.Round(net_move_dir.x * 100));
                    netobj.syc_data.p[7] = (int)(Mathf.Round(net_move_dir.z * 100));
                    netobj.syc_data.p[4] = ani_con.super_state;
                    
                }
                //非本地时根据收到的数据修正
                else
                {
                    // Decodes velocity at the same hundredths scale the owner used.
                    net_move_dir = new Vector3(netobj.syc_data_back.p[6] * 0.01f, 0, netobj.syc_data_back.p[7] * 0.01f);
                    if(net_move_dir.sqrMagnitude > 0.1f && net_control_time > 0 )
                    {
                        cha_move(final_speed, net_move_dir);
                        ani_con.ani_speed = 1;
                        net_control_time -= Time.deltaTime;
                    }
                    ani_con.super_state = netobj.syc_data_back.p[4];

                    //根据动画播放状态矫正
                    if (ani_con.in_ani_move == false)
                    {
                        transform.rotation = netobj.transform.rotation;
                        // Predicts ahead of the last networked position by ping, e.g. velocity
                        // (2,0,0) at 150 ms places the target 0.3 further along x.
                        Vector3 cpos = netobj.transform.position + net_move_dir * lanridex_client_manager.pingms * 0.001f;
                        float cdis = Vector3.Distance(transform.position, cpos);
                        // Small errors under 1 blend slowly (rate 3), errors from 1 to 2 blend at
                        // rate 10, and larger ones snap.
                        if (cdis < 1)
                        {
                            transform.position = Vector3.Lerp(transform.position, cpos, Time.deltaTime * 3);
                        }
                        else if (cdis < 2)
                        {
                            transform.position = Vector3.Lerp(transform.position, cpos, Time.deltaTime * 10);
                        }
                        else
                        {
                            transform.position = cpos;
                        }
                    }
                }
            }
            else
            {
                // After the battle ends, the animation speed drops to 0 and the agent stops where
                // the character stands.
                ani_con.ani_speed = 0;
                if (agent.enabled == true)
                {
                    agent.SetDestination(transform.position);
                    agent.enabled = false;
                }
            }
        }

        // Reload counts down only after the attack window has passed, so steady firing pauses it;
        // each expiry returns one bullet, and the timer restarts only while ammo is below 3.
        if (bullet_cd_time > 0 && (Time.time - attack_start_time) >= (data_con.cha_data.attack_ani_time + data_con.cha_data.attack_cd))
        {
            bullet_cd_time -= Time.deltaTime;
            if (bullet_cd_time <= 0 && bullet_count < 3)
            {
                bullet_count += 1;
                if(bullet_count < 3)
                {
                    bullet_cd_time = data_con.cha_data.attack_reload_cd;
                }
            }
        }

    }

    /// <summary>
    /// Ignored while the joystick or an attack animation has switched the agent off, or while the
    /// character is not controllable.
    /// </summary>
    public void cha_go(Vector3 pos)
    {
        if (agent.enabled && can_control)
        {
            move_pos = pos;
            agent.SetDestination(move_pos);
        }
    }
    /// <summary>
    /// Uses the normal attack window even after a super, because both write the same
    /// attack_start_time.
    /// </summary>
    public bool can_attack()
    {
        bool can = false;
        if ((Time.time - attack_start_time) >= (data_con.cha_data.attack_ani_time + data_con.cha_data.attack_cd) && bullet_count > 0 && can_control && ani_con.in_ani_move == false)
        {
            can = true;
        }
        return can;
    }
    public void cha_attack(Vector3 pos)
    {
        if (can_attack())
        {
            // Faces the target on the horizontal plane by dropping the y part of the direction.
            transform.forward = pos - transform.position;
            transform.forward = new Vector3(transform.forward.x, 0, transform.forward.z);
            attack_start_time = Time.time;
            attack_ani_time = data_con.cha_data.attack_ani_time;
            attack_wait_time = data_con.cha_data.attack_ani_time + data_con.cha_data.attack_cd;
            ani_con.aim_pos = pos;
            ani_con.ani_attack(transform.forward);
            // Starts the reload timer only if it is not already running, so a reload in progress
            // is not reset.
            if (bullet_cd_time <= 0)
            {
                bullet_cd_time = data_con.cha_data.attack_reload_cd;
            }
            bullet_count--;
        }
    }
    public bool can_super()
    {
        bool can = false;
        // A super needs only attack_cd since the last start, a full charge, control, and no
        // animation move in progress.
        if ((Time.time - attack_start_time) >= (data_con.cha_data.attack_cd) && super_count >= data_con.cha_data.super_charge && can_control && ani_con.in_ani_move == false)
        {
            can = true;
        }
        return can;
    }
    public void cha_super(Vector3 pos)
    {
        if (can_super())
        {
            transform.forward = pos - transform.position;
            transform.forward = new Vector3(transform.forward.x, 0, transform.forward.z);
            ani_con.aim_pos = pos;
            attack_start_time = Time.time;
            attack_ani_time = data_con.cha_data.super_ani_time;
            attack_wait_time = data_con.cha_data.super_ani_time + data_con.cha_data.super_cd;
            ani_con.ani_super(transform.forward);
            // Firing spends the whole charge.
            super_count = 0;
        }
    }
    public void cha_super_charge(int am)
    {
        // Adds am to the charge and caps it at super_charge, e.g. 40 + 25 with a cap of 50 gives
        // 50; there is no lower bound.
        super_count += am;
        if (super_count >= data_con.cha_data.super_charge)
        {
            super_count = data_con.cha_data.super_charge;
        }
    }
    /// <summary>
    /// Sets the velocity outright at exactly sp in the flattened direction; a zero direction
    /// normalizes to zero and stops the body.
    /// </summary>
    public void cha_move(float sp, Vector3 dir)
    {
        if (can_control)
        {
            dir.y = 0;
            dir = dir.normalized;
            rb.velocity = dir * sp;
        }
    }
    /// <summary>
    /// Unlike cha_move, this pushes toward the target velocity with a velocity change scaled by
    /// deltaTime * 60 (about 1 at 60 fps), caps speed at 10, and ignores can_control.
    /// </summary>
    public void cha_moves(float sp, Vector3 dir)
    {
        dir.y = 0;
        dir = dir.normalized;
        velocity_change = (dir * sp) - rb.velocity;
        rb.AddForce(new Vector3(velocity_change.x, 0, velocity_change.z) * Time.deltaTime * 60, ForceMode.VelocityChange);
        rb.velocity = Vector3.ClampMagnitude(rb.velocity, 10);
    }
    /// <summary>
    /// Clears input, keeps the current facing, turns off the collider and agent, and leaves control
    /// off until cha_reborn.
    /// </summary>
    public void cha_dead()
    {
        move_dir = Vector3.zero;
        aim_dir = transform.forward;
        move_pos = transform.position;
        can_control = false;
        rb.drag = 10;
        GetComponent<Collider>().enabled = false;
        if (agent.enabled)
        {
            agent.SetDestination(move_pos);
            agent.enabled = false;
        }
    }
    public void cha_reborn()
    {
        // Acts only on a dead character, so repeated calls do not refill ammo for a live one.
        if (can_control == false)
        {
            move_pos = transform.position;
            can_control = true;

            bullet_cd_time = 0;
            bullet_count = 3;

            GetComponent<Collider>().enabled = true;
        }
    }
}
