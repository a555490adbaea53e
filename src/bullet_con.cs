/*
 * Drives one projectile from launch to removal. setup_bullet must be called after spawning; it
 * copies in damage, speed, range and owner and works out final_life. FixedUpdate then steers the
 * rigidbody every physics step and ends the bullet once final_life runs out, unless it is a mine.
 * Trigger contacts with players, walls, bushes, defenders, power boxes and the outside zone apply
 * damage, poison, healing, slowing, knockback and wall hits. OnCollisionEnter reflects bouncing
 * bullets off walls. The can_ flags choose among these behaviours, and dead plays end effects,
 * spawns any child bullet and reports before destroying the object.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

public class bullet_con : MonoBehaviour
{
	public Rigidbody rb;
	public bool can_through_player=false;
	public bool can_through_wall=false;
	public bool can_bounce=false;//躲，睡莲箭
	public bool can_ballistic=false;//太阳矢
	public bool can_back=false;//太岁艾特的背命刀
	public bool can_continue=false;//手雷
	public bool can_nodamage=false;//龙卷枪
	public bool can_breakwall = false;//光线分身子弹
	public bool can_slow=false;//庚辛金
	public bool can_mine=false;//地雷
	public bool can_report=false;//汇报有其他有多少子弹
	public bool can_heal=false;//医疗箱
	
	public GameObject dead_born_prefab;
	public int effect_order = 0;	//0 是开始前，1 hit，2 stop，3 fun
	public string effect_fun;
	public GameObject ownerteam_bullet;
	public GameObject enemyteam_bullet;
	public Renderer mine_red_mark;
	public Renderer mine_blue_mark;
	
	public string prefab_name;
	
	//参数
	public string effect_start;
	public string effect_hit;
	public string effect_hit_dead;
	public string effect_self_dead;
	
	
	public int super_charge = 10;//发射攒一条magic
	public int hp;
	
	
	public Transform bullet_render;
	public int bullet_ani_type = 0;//0为直线不旋转，1为直线旋转正面，2为直线自转（太1单枪），3直线水平转（镰刀）
	public Vector3 aim_pos;
	public float speed;
	public float speed_bias;
	public float push_dis;
	public float push_time;
	public float final_life;
	public float life;
	public float starttime;
	public int damage;
	public int team_id;
	public float distance;
	public bool isreal=false;
	public int toxic_damage;
	public float toxic_time;
	public int push_type;
	public float range;
	public bool inback = false;
	public int attack_id=0;
	public int bullet_id = 0;
	public float v_speed=0f;

	public int fanback=0;
	public Collider hard_collider;	//用于弹射的硬件碰撞,绕过fixed physic

	public effect_manager effect_manager;
	public ani_con owner;
	public List<state_con> cache_state;
	public SphereCollider coll;
	
	public AudioSource maudio;
	
	private void Start(){
		fanback = 0;
		
		
		maudio = GetComponent<AudioSource>();
		
		
		// Toggling the collider every 0.5 seconds makes targets still inside the trigger raise
		// OnTriggerEnter again each time it switches back on, about once per second.
		if(can_continue){
			InvokeRepeating( "stay_check", 0.5f, 0.5f );
		}
		if(can_slow || can_mine){
			InvokeRepeating( "slow_check", 0.2f, 0.2f );
		}
		
		// The hard collider is kept only for bouncing bullets, which need real collisions to reach
		// OnCollisionEnter.
		if(!can_bounce && hard_collider){
			hard_collider.enabled = false;
		}
		
		coll = GetComponent<SphereCollider>();
		
		if(maudio && bs_class.player_data.player_settings.sound==0 && maudio.enabled){
			maudio.Play();
		}
	}

	private void stay_check(){
		if(can_continue)
		{
			GetComponent<Collider>().enabled = !GetComponent<Collider>().enabled;
		}
	}
	private void slow_check(){
		if(can_slow){
			if(coll){
				for(int i=0;i<cache_state.Count;i++){
					if(coll.radius >= Vector3.Distance(cache_state[i].transform.position,transform.position)){
						cache_state[i].state_get_slow();
					}
				}
			}
		}
		if(can_mine){
			// Before burial (inmine 0), an enemy mine hides both team visuals once 0.2 seconds
			// have passed. After burial it blinks its team's mark and plays its sound on every
			// 0.2-second tick.
			if(inmine==0){
				if(Time.time - starttime >= 0.2f){
					//只有敌方的地雷要隐藏，否则 地雷 从自己的地雷进入会播放bbbbbbbbba这“尾音？”，因为collider不会消失
					if(team_id != cam_con.team_id){ 
						ownerteam_bullet.SetActive(false);
						enemyteam_bullet.SetActive(false);
					}
				}
			}
			else{
				//隐藏的显示标识折射图标
				if(team_id==cam_con.team_id){
					mine_blue_mark.enabled = !mine_blue_mark.enabled;
				}else{
					mine_red_mark.enabled = !mine_red_mark.enabled;
				}
				if(maudio && bs_class.player_data.player_settings.sound==0 ){
					maudio.Play();
				}
			}
		}
	}
	
	
	private void FixedUpdate()
	{		
		float vl = 0f;	//特殊情况下的Y轴速度
		
		if(rb){
			rb.WakeUp();
			
			if(can_back)
			{
				// The returning blade starts homing 0.2 seconds before it would cover bdis at base
				// speed; for example, bdis 10 at speed 20 switches at 0.3 seconds.
				if(Time.time - starttime >= (bdis/speed-0.2f)){
					fanback=1;
				}
				
				if(fanback == 1)
				{
					// Aims at the owner on the ground plane, and the Lerp by deltaTime times 1.9
					// turns the velocity gradually instead of snapping it.
					Vector3 tv = (owner.transform.position+Vector3.up*transform.position.y*0.5f-transform.position).normalized;
					tv.y=0f;
					rb.velocity = Vector3.Lerp(rb.velocity,(speed+speed_bias)*tv,Time.deltaTime*1.9f);
				}
				else{
					rb.velocity = transform.forward*(speed+speed_bias);
				}
			}
			else if(!can_ballistic){
				rb.velocity = transform.forward*(speed+speed_bias);
			}
			else{
				// The vertical term is positive for the first half of final_life and negative
				// after, giving a rise and fall. With final_life 1 and v_speed about 16.7, vl is
				// about 8.3 at launch, 0 at 0.5 seconds and about -8.3 at 1 second.
				rb.velocity = transform.forward*(speed-speed_bias);
				
				vl = v_speed*(final_life*0.5f-(Time.time-starttime));
				
				transform.Translate(Vector3.up*vl*Time.deltaTime);
			}
			
			cache_velocity = rb.velocity;
		}
		
		if(bullet_render){
			
			if(bullet_ani_type == 1){
				bullet_render.forward = new Vector3(rb.velocity.x,vl,rb.velocity.z);
			}
			else if(bullet_ani_type == 2){
				bullet_render.Rotate(Vector3.right*300f*Time.deltaTime);
			}
			else if(bullet_ani_type == 3){
				bullet_render.Rotate(Vector3.up*800f*Time.deltaTime,Space.World);
			}
			
		}
		
		if(Time.time - starttime >= final_life && !can_mine)
		{
			dead(false);
		}
	}
	
	
	public void setup_bullet(int dmg,float dis,float sp,float spb,float lf,Vector3 apos,float p_dis,float p_ti,int p_ty,int t_dmg,float t_time,ani_con o,int tid,bool ir,int atid,int buid,int nostef)
	{	
		//setup
		aim_pos = apos;
		speed = sp;
		speed_bias = spb;
		damage = dmg;
		team_id = tid;
		distance = dis;
		life = lf;
		push_dis = p_dis;
		push_time = p_ti;
		push_type = p_ty;
		toxic_damage = t_dmg;
		toxic_time = t_time;
		attack_id = atid;
		bullet_id = buid;
		
		// A range-limited bullet lives as long as it takes to cover dis at sp, so dis 12 at sp 24
		// gives 0.5 seconds. The flag checks below override this in order, and the last one that
		// matches wins.
		if(dis>0){
			final_life = dis/sp;
		}
		else{
			final_life = life;
		}
		
		//本命dao
		if(can_back){
			bdis = distance;
			final_life = life;
		}
		
		if(can_ballistic){
			// Flight time is the distance to aim_pos at horizontal speed sp-spb, and v_speed
			// scales with it. For example, 10 units at 10 per second gives final_life 1 and
			// v_speed 20/1.2, about 16.7.
			final_life = Vector3.Distance(transform.position,aim_pos)/(sp-spb);
			v_speed = 20f/(final_life+0.2f);
		}
		
		if(can_continue || can_mine || !rb){
			final_life = life;
		}
		
		owner = o;
		//缓存子弹到角色，目前只有蓝球塔本位用到
		if(can_report)
		{
			owner.ani_cache_bullet(this);
		}
		
		if(can_mine){
			//挖坑
			transform.position = cam_con.cc.find_stand_pos(transform.position);
		}
		
		//保证是自己人放的
		isreal = ir;
		
		starttime = Time.time;
		//隐藏地雷对另一方的
		if(team_id == cam_con.team_id){
			ownerteam_bullet.SetActive(true);
			enemyteam_bullet.SetActive(false);
		}else{
			ownerteam_bullet.SetActive(false);
			enemyteam_bullet.SetActive(true);
		}
		
		//发射特效
		if(effect_start != string.Empty && nostef==0)
		{
			effect_manager.e.do_effect(effect_start,transform.position,transform.forward,range);
		}
		
		
	}
	private void dead(bool hitdead)
	{	
		// Triggers of one physics step may all end the bullet before Destroy takes effect.
		if(isdead) return;
		isdead = true;
		//碰撞到敌人的死亡特效
		if(hitdead && effect_hit_dead != string.Empty){
			effect_manager.e.do_effect(effect_hit_dead,transform.position,-transform.forward,range);
		}
		//非碰撞敌人的死亡特效
		if(!hitdead && effect_self_dead != string.Empty){
			effect_manager.e.do_effect(effect_self_dead,transform.position,-transform.forward,range);
		}
		
		if(dead_born_prefab){
			// The child inherits every stat, the owner and the team, and is then placed at a
			// random height of 0.05 to 0.1.
			GameObject b_item = Instantiate(dead_born_prefab,transform.position,dead_born_prefab.transform.rotation);
			bullet_con bc = b_item.GetComponent<bullet_con>();
			bc.setup_bullet(damage,distance,speed,speed_bias,life,aim_pos,push_dis,push_time,push_type,toxic_damage,toxic_time,owner,team_id,isreal,attack_id,bullet_id,0);
			b_item.transform.position = new Vector3(b_item.transform.position.x,UnityEngine.Random.Range(0.05f,0.1f),b_item.transform.position.z);
			b_item.SetActive(true);
		}
		
		//汇报动作
		if(can_report)
		{
			owner.last_bullet_change_time = Time.time;
		}
		Destroy(gameObject);
	}
	public void net_dead()
	{
		Destroy(gameObject);
	}
	
	
	//穿墙穿战士的只有光粒弹
	private void OnTriggerEnter(Collider other)
	{
		//被子弹
		if(!can_ballistic){
			//子弹发射后命中战士才走这里
			//子弹发射后命中墙壁
			//子弹发射后命中灌木
			
			if(other.transform.tag == "Player")
			{
				state_con state = other.GetComponent<state_con>();
				// Dead players are ignored. Friendly contact matters only for healing; every other
				// branch below requires a different team.
				if( state && !state.is_dead )
				{


					if(state.team_id==team_id &&can_heal){//手雷和医疗箱
						state.state_get_healed(damage,attack_id,owner.state_con.player_id);
					}
					
					if(state.team_id!=team_id)
					{

						//负面效果
						if(can_slow && !cache_state.Contains(state)){
							cache_state.Add(state);
							slow_check();//子弹在战士中途消失，再出发一次
						}
						//中毒
						if(toxic_time>0f && toxic_damage>0 && !can_nodamage){
							state.state_get_toxic(toxic_damage,toxic_time,owner);
						}
						
						
						//起爆
						if(!can_mine && !can_nodamage && !can_heal){
							state.state_get_damage(damage,attack_id,isreal,owner.state_con);
							//加M值
							if(owner){
								//攻击+满伤加倍
                                if (can_continue)
                                {
                                    owner.state_con.state_super_charge(super_charge);
                                }
                                else
                                {
                                    owner.state_con.state_super_charge(super_charge);
                                }
                            }
							
						}
						
						// The coroutine sets inmine to 1 before its first wait, so later contacts
						// cannot start a second countdown.
						if(can_mine && inmine == 0){			
							StartCoroutine( bullet_mine_explode(life) );
						}
						
					}
					
					
					
					//战士被击飞
					//推开的情况（排除0距离漏判的情况）
					if(state.team_id!=team_id && push_dis > 0f && !can_mine){

						ani_con ac = other.GetComponent<ani_con>();
						if(ac){
							ac.ani_break();
							
							
							Vector3 target_dir = Vector3.zero;
							//相对于战士的方向
							Vector3 world_dir = Vector3.zero;
							int pt = 0;
							// target_dir is the push direction and world_dir its opposite. Types 0
							// and 2 push away from the bullet, type 1 pushes along the flight, and
							// type 4 pulls toward the bullet. Type 3 reverses the bullet on its
							// first hit and sets speed to push_dis/push_time, for example 3 over
							// 0.3 seconds giving 10. Only type 2 passes its own type on; every
							// other type passes 0.
							if(push_type == 0 || push_type == 2 ){
								//炸弹
								target_dir = other.transform.position-transform.position;
								world_dir = transform.position-other.transform.position;
								pt=push_type;
							}
							else if(push_type == 1){
								//弹射
								target_dir =transform.forward;
								world_dir = -transform.forward;
								pt=0;
							}
							else if(push_type == 3){
								//折回
								pt=0;
								if(!inback){
									target_dir = -transform.forward;
									world_dir = transform.forward;
									
									inback = true;
									transform.forward = -transform.forward;
									speed = push_dis/push_time;
									
								}else{
									target_dir =transform.forward;
									world_dir = -transform.forward;
								}
							}
							else if(push_type == 4){

								world_dir = other.transform.position-transform.position;
								target_dir = transform.position-other.transform.position;
								pt=0;
							}
							
							//注意第一个参数为必须参数
							ac.ani_move(other.transform.position+push_dis*target_dir.normalized,push_dis,push_time,0.5f,pt,0,0f,0f,0,target_dir.normalized,world_dir.normalized);
							
						}
					}
					
					//反弹的子弹 被玩家撞上的 消失
					if(!can_through_player && state.team_id!=team_id)
					{
						dead(true);
					}
					
					
					
					//碰撞特效
					if(state.team_id!=team_id && effect_hit != string.Empty){
						effect_manager.e.do_effect(effect_hit,transform.position,transform.forward,range);
					}
				}
			}
			//hit wall dead 龙卷射线不死
			else if(other.transform.tag == "wall" || other.transform.tag == "bound" || other.transform.tag=="bush")
			{
				// Bushes never stop a bullet, and bouncing bullets are left to OnCollisionEnter.
				// Walls and bounds end every other bullet unless it passes walls.
				if(!can_bounce && other.transform.tag!="bush")
				{
					//停顿
					if(effect_order==3){
						effect_manager.e.do_effect(effect_fun,transform.position,transform.forward,range);
					}
					//穿墙
					if(!can_through_wall){
						//折返
						if(can_back){
							// A returning blade that first meets a wall turns around and stops; a
							// wall hit more than 0.1 seconds later ends it, so repeat triggers
							// from the same wall are ignored.
							if(fanback==0){
								transform.Rotate(Vector3.up*180f, Space.World);
								//反向一瞬间，突然减速
								rb.velocity = Vector3.zero;
								fanback=1;
								fanhittime = Time.time;
							}
							else if(fanback>0 && Time.time-fanhittime>0.1f){
								dead(true);
							}
						}
						else{
							dead(true);
						}
					}
				}
				
				//被墙挡住
				//如果是墙体打中的，发出子弹打中墙体的消息，会让墙 响一声，或是如果是真的，就让墙消失
				if(other.transform.tag=="wall" || other.transform.tag=="bush")
				{
					block_mark bm = other.transform.GetComponent<block_mark>();
					
					if(bm){
						// Only wall-breaking bullets destroy blocks, passing isreal so block_con
						// can tell a local kill from a remote one; all other bullets just pulse
						// the block.
						if(can_breakwall ){
							bm.tell_block_dead(isreal);
						}
						else{
							bm.tell_block_hit();
						}
					}
					
					//草丛被打到
					if(other.transform.tag=="bush")
					{
						effect_manager.e.do_effect("gh",other.transform.position,transform.forward,0f);
					}
				}
			}
			
			//double car财神传送到地雷 直接打到目标也要受伤
			else if(other.transform.tag=="defend")
			{
				//击中
				defend_con dc = other.transform.GetComponent<defend_con>();
				if(dc && dc.team_id!=team_id && !can_mine && !can_heal){
					//造成伤害
					if(!can_nodamage && damage > 0){
						dc.defend_get_damage(damage,isreal);
					}
					//造成中毒
					if(toxic_damage>0 && toxic_time > 0f && !can_nodamage){
						dc.defend_get_toxic(toxic_damage,toxic_time,isreal);
					}
					
					//停顿
					if(effect_order==3){
						effect_manager.e.do_effect(effect_fun,transform.position,transform.forward,range);
					}
					
					//穿墙
					if(!can_through_player)
					{
						dead(true);
					}
				}
			}
			else if(other.transform.tag=="powerbox" && !can_mine)
			{
				//击中
				powerbox_con bc = other.transform.GetComponent<powerbox_con>();
				if(bc && !can_nodamage && damage > 0 && !can_heal){
					bc.box_get_damage(damage,isreal);
				}
				
				//停顿
				if(effect_order==3){
					effect_manager.e.do_effect(effect_fun,transform.position,transform.forward,range);
				}
				
				//穿墙
				if(!can_through_player)
				{
					dead(true);
				}
			}
		}
		
		// The outside zone ends every bullet except continuous and mine ones, ballistic ones
		// included.
		if(other.transform.tag == "outside"){
			if(can_continue || can_mine){}
			else{
				dead(true);
			}
		}
		
	}
	
	IEnumerator bullet_mine_explode(float t)
	{
		// After burial the mine waits its life, then sets life to 0.1 and dies as a self-death, so
		// any child bullet inherits 0.1.
		GetComponent<Collider>().enabled=false;//埋没触发器本身
		inmine=1;
		if(team_id==cam_con.team_id){
			ownerteam_bullet.SetActive(true);
		}else{
			enemyteam_bullet.SetActive(true);
		}
		
		//地真拉对方，地雷直接爆炸
		yield return new WaitForSeconds(t);
		life = 0.1f;
		dead(false);
	}
	
	
	
	public Vector3 cache_velocity;
	public float bdis;//测量反弹距离
	public Collider cache_collider;
	public int inmine=0;
	public bool isdead=false;
	public float coll_time = 0f;
	public float fanhittime=0f;
	//水平面上反弹
	private void OnCollisionEnter(Collision c) {
		// The 0.05-second cooldown keeps one impact from reflecting twice.
		if(can_bounce && Time.time-coll_time > 0.05f )
		{	
			if(c.collider.tag == "wall" || c.collider.tag == "bound")
			{
				//通过发撞到物体表面的法线判定子弹要反向的方向
				Vector3 ang = c.contacts[0].normal;
				// The contact normal is snapped to the nearest horizontal world axis, so
				// reflections stay flat and axis-aligned.
				if(Mathf.Abs(ang.x) > Mathf.Abs(ang.z)){
					if(ang.x > 0){
						ang=new Vector3(1f,0f,0f);
					}
					else
					{
						ang = new Vector3(-1f,0f,0f);
					}
				}
				else{
					if(ang.z > 0){
						ang=new Vector3(0f,0f,1f);
					}
					else{
						ang=new Vector3(0f,0f,-1f);
					}
				}
				
				// If the snapped normal points along the travel direction, the other horizontal
				// axis is used instead, always its negative side, since that component is 0 after
				// snapping.
				if(Vector3.Dot(transform.forward,ang) > 0)
				{
					//顶面弹上去
					if(Mathf.Abs(ang.x) < Mathf.Abs(ang.z))
					{
						if(ang.x > 0)
						{
							ang = new Vector3(1f,0f,0f);
						}
						else
						{
							ang = new Vector3(-1f,0f,0f);
						}
					}
					else
					{
						if(ang.z > 0){
							ang = new Vector3(0f,0f,1f);
						}
						else
						{
							ang = new Vector3(0f,0f,-1f);
						}
					}
				}
				
				transform.forward = Vector3.Reflect(transform.forward.normalized,ang);
				coll_time = Time.time;
			}
		}
	}
}
