/*
 * Drives one character's animation, movement bursts and visual feedback each frame: run speed,
 * head look-at, dash and jump moves, spawn-glow, damage flash, bush tint, hiding and the
 * super-ready ground markers. ani_attack and ani_super start an animation and, on the owning
 * client, send facing, aim, ids and random-table indices to others; ani_attack_net and
 * ani_super_net copy those values and replay the same call. The bullets themselves appear later,
 * when animation events relayed by ani_ik_con call ani_born_attack_bullet or
 * ani_born_super_bullet, which step through rand_table from the shared indices so copies given the
 * same indices pick the same spread. Bullets registered with ani_cache_bullet are polled every 0.1
 * s and sent by the owner as bullet_net records after 0.5 s without change; ani_con_set_bullet_net
 * applies such records. Start fills the component references that Update and every other method
 * use.
 */
using System.Collections.Generic;
using UnityEngine;
public class ani_con:MonoBehaviour
{
	public AudioClip attack_sound;
	public AudioClip attack_start_sound;
	public AudioClip super_sound;
	public AudioClip super_start_sound;
	public AudioSource maudio;

	public GameObject might_effect;
	public GameObject cha_mark_blue;
	public GameObject cha_mark_green;
	public GameObject cha_mark_red;

	public float ani_speed;
	public Animator animator;
	public ani_ik_con ani_ik_con;

	public Transform lookpos;
	/// <summary>
	/// Reset to 0 by attack and super and raised by 0.3 per second; head look-at is enabled only
	/// once it passes 1, about 3.3 s after the last shot.
	/// </summary>
	float lookweight;

	public bool isdead;

	public Vector3 aim_pos;

	public state_con state_con;
	public Renderer[] renders;
	public float redtime;
	public Color redc=Color.red;
	public Color might_color;
	public float hidetime;
	public bool ishide;
	public float bushtime;
	public Color cha_bushc;
	public Color bushc=Color.white;
	public float showtime;
	public int attack_add;
	public int super_add;
	public Rigidbody rb;
	public data_con data_con;
	public netobj netobj;

	public bool iswhite;

	/// <summary>
	/// Seconds spent without a break in the hiding branch of Update; renderers are switched off
	/// only once it passes 0.7.
	/// </summary>
	public float hide_time_count;


	/// <summary>
	/// Read by Update: 0 hides both ground markers, 1 shows the ready mark and 2 shows the clicked
	/// mark.
	/// </summary>
	public int super_state;
	public GameObject super_ready_mark;
	public GameObject super_ready_team;
	public GameObject super_ready_owner;
	public GameObject super_ready_enemy;
	public  GameObject super_clicked_mark;




	public int attack_id;
	Vector3 ani_atk_dir;
	public int super_id;
	Vector3 ani_sup_dir;


	/// <summary>
	/// Filled by ani_move; while a move runs, Update drives the rigidbody for ani_move_time and
	/// keeps showtime at 1 for a further ani_move_cd seconds.
	/// </summary>
	public bool in_ani_move;
	public float ani_move_start_time;
	public float ani_move_dis;
	public float ani_move_time;
	public float ani_move_cd;
	public int ani_move_type;
	public int ani_move_break;
	public float ani_move_push_dis;
	public float ani_move_push_time;
	public float ani_move_push_type;
	public Vector3 ani_move_dir;
	public Vector3 ani_move_body_dir;

	public bool isreal;



	public GameObject attack_bullet_prefab;
	public Transform attack_point1;
	public Transform attack_point2;
	public Transform[] attack_effect_point;
	public string attack_effect_fun;
	public int rand_count;
	public int bias_rand_count;
	public int bullet_id;
	/// <summary>
	/// Read at rand_count for angle jitter and at bias_rand_count for speed jitter; each bullet
	/// advances both indices, which wrap to 0 after the last entry.
	/// </summary>
	public int[] rand_table;

	public GameObject super_bullet_prefab;
	public Transform super_point1;
	public Transform super_point2;
	public Transform[] super_effect_point;
	public string super_effect_fun;

	/// <summary>
	/// Holds bullets registered through ani_cache_bullet; check_bullet_cache reports them and
	/// ani_con_clear_bullet kills and forgets them.
	/// </summary>
	public List<bullet_con> pre_bullet_super;
	public float last_bullet_change_time;


	/// <summary>
	/// All team marks start hidden, so none shows until ani_setup_cha_mark turns on the one that
	/// matches ownership and team.
	/// </summary>
	void Awake(){
		cha_mark_green.SetActive(false);
		cha_mark_blue.SetActive(false);
		cha_mark_red.SetActive(false);
		might_effect.SetActive(false);
	}
	void Start(){
		rb=GetComponent<Rigidbody>();
		maudio = GetComponent<AudioSource> ();
		animator = GetComponentInChildren<Animator> ();
		ani_ik_con = GetComponentInChildren<ani_ik_con> ();
		ani_ik_con.ani_con = this;
		// Integer Random.Range excludes its upper bound, so with a 20-entry table rand_count
		// starts between 9 and 18 and bias_rand_count between 0 and 7.
		bias_rand_count = Random.Range (0, 8);
		rand_count = Random.Range (9, rand_table.Length-1 );
		state_con = GetComponent<state_con> ();
		renders = GetComponentsInChildren<Renderer> ();

		data_con = GetComponent<data_con> ();

		pre_bullet_super = new List<bullet_con> ();
		// Runs check_bullet_cache every 0.1 s, starting 1 s after Start.
		InvokeRepeating ("check_bullet_cache", 1, 0.1f);

		// The markers are detached so the character's facing and damage scale punch don't reach
		// them; Update moves them back onto the character each frame.
		super_clicked_mark.transform.parent = null;
		super_ready_mark.transform.parent = null;

		// Random starting ids, raised once per shot and sent with the RPCs so bullets can be
		// matched by attack_id and bullet_id across clients.
		attack_id=Random.Range(0,700);
		super_id=Random.Range(0,700);

	}
	void Update(){
		if (!isdead) {
			// Speed decays toward 0 at rate 10 per second, so the run animation keeps going only
			// while something sets ani_speed again every frame.
			ani_speed = Mathf.Lerp (ani_speed, 0, Time.deltaTime*10);
			if (lookweight > 1) {
				if (lookpos) {
					ani_ik_con.canlook = true;
					ani_ik_con.pos = lookpos.position;
				} else {
					ani_ik_con.canlook = false;
				}
			} else {
				ani_ik_con.canlook = false;
				lookweight += Time.deltaTime * 0.3f;
			}
		} else {
			ani_ik_con.canlook = false;
			ani_speed = 0;
		}
		animator.SetFloat ("speed", ani_speed);

		if (!isdead) {
		// For ani_move_time plus ani_move_cd after a move starts, showtime is held at 1, which
		// holds back bush tint and hiding below.
		if (Time.time - ani_move_start_time <= ani_move_time + ani_move_cd) {
				showtime = 1;
				if (in_ani_move && Time.time - ani_move_start_time <= ani_move_time) {
								// Constant speed that covers the distance in the given time: dis 6
								// over time 0.3 gives 20 units per second.
								rb.velocity = ani_move_dis / ani_move_time * ani_move_dir;
								transform.forward = ani_move_body_dir;
								if (ani_move_type == 2) {
										// Jump arc for type 2: the vertical step is proportional
										// to half the move time minus elapsed time, so it rises in
										// the first half and falls in the second; the clamp below
										// keeps y at 0 or above.
										transform.Translate (Vector3.up * (50 / (ani_move_time + 0.3f)) * ((ani_move_time * 0.5f) - (Time.time - ani_move_start_time)) * Time.deltaTime);
								}
								if (transform.position.y < 0) {
										transform.position = new Vector3 (transform.position.x, 0, transform.position.z);
								}
						}else if (in_ani_move && Time.time - ani_move_start_time <= ani_move_time+ani_move_cd && ani_move_type==2){
				// During the cooldown after a type 2 jump the position is snapped each frame to
				// what cam_con.cc.find_stand_pos returns.
				transform.position=cam_con.cc.find_stand_pos(transform.position);
			}
				}else{
					in_ani_move=false;
				}
			// Scale recovery, spawn glow, damage flash, bush tint, hiding and the showtime
			// countdown run only while scene_manager.in_game is set.
			if(scene_manager.in_game){
			// Eases back the 1.2 scale and random offset set by ani_damage at rate 12 per second.
			transform.localScale = Vector3.Lerp (transform.localScale, Vector3.one, Time.deltaTime*12);
			animator.transform.localPosition=Vector3.Lerp(animator.transform.localPosition,Vector3.zero,Time.deltaTime*12);
		// For 3 s after state_con.reborn_time the emission is set to might_color and might_effect
		// is shown; iswhite makes the material writes happen only when this switches on or off.
		if(Time.time-state_con.reborn_time<3){
			if(!iswhite){
				iswhite=true;
				for(int j=0;j<renders.Length;j++){
					for(int i=0;i<renders[j].materials.Length;i++){
						renders[j].materials[i].SetColor ("_EmissionAdd", might_color);
					}
				}
				might_effect.SetActive(true);
			}
		}else{
			if(iswhite){
				iswhite=false;
				for(int j=0;j<renders.Length;j++){
					for(int i=0;i<renders[j].materials.Length;i++){
						renders[j].materials[i].SetColor ("_EmissionAdd", Color.black);
					}
				}
				might_effect.SetActive(false);
			}
		}
		// redtime drains from 1 in about a third of a second; redc alpha is 1 minus redtime, so at
		// redtime 0.4 alpha is 0.6.
		if (redtime > 0) {
						redtime -= Time.deltaTime*3;
						redtime=Mathf.Clamp(redtime,0,1);
						redc.a=1-redtime;
						for(int j=0;j<renders.Length;j++){
							for(int i=0;i<renders[j].materials.Length;i++){
								renders[j].materials[i].SetColor ("_EmissionAdd", redc);
							}
						}
				}
		// Bush tint needs showtime at or below 0; bushtime drains at 7 per second, so it holds for
		// about 0.14 s unless ani_inbush sets it again.
		if (bushtime > 0 && showtime<=0) {
						bushtime -= Time.deltaTime*7;
						cha_bushc=Color.Lerp(cha_bushc,bushc,Time.deltaTime*7);
						for(int j=0;j<renders.Length;j++){
							for(int i=0;i<renders[j].materials.Length;i++){
								renders[j].materials[i].SetColor ("_ColorMulti", cha_bushc);
							}
						}
				}else{
			if(bushtime>0){
				bushtime-=Time.deltaTime*7;
			}
			// Otherwise _ColorMulti fades back toward white, and the writes stop once its red
			// channel reaches 0.99.
			if(cha_bushc.r<0.99){
						cha_bushc=Color.Lerp(cha_bushc,Color.white,Time.deltaTime*15);
						for(int j=0;j<renders.Length;j++){
							for(int i=0;i<renders[j].materials.Length;i++){
								renders[j].materials[i].SetColor ("_ColorMulti", cha_bushc);
							}
						}
				}
				}
		// Hiding also keeps bushtime at 1 so the bush tint applies; renderers turn off after 0.7 s
		// and come back as soon as hidetime runs out or an action sets showtime.
		if (hidetime > 0 && showtime<=0) {
			hidetime-=Time.deltaTime*7;
			hide_time_count+=Time.deltaTime;
			bushtime=1;
			if(hide_time_count>0.7f && !ishide){
				for(int j=0;j<renders.Length;j++){
					renders[j].enabled=false;
				}
				ishide=true;
			}
		}else{
			hide_time_count=0;
			if(hidetime>0){
				hidetime-=Time.deltaTime*7;
			}
			if(ishide){
				for(int j=0;j<renders.Length;j++){
					renders[j].enabled=true;
				}
				ishide=false;
			}
		}
		// showtime counts down about one second after an attack, super, damage or move.
		if(showtime>0){
			showtime-=Time.deltaTime;
		}
		}

		if(super_state==0){
			if(super_ready_mark.activeSelf){
				super_ready_mark.SetActive(false);
			}
			if(super_clicked_mark.activeSelf){
				super_clicked_mark.SetActive(false);
			}
		}else if(super_state==1){
			if(!super_ready_mark.activeSelf){
				super_ready_mark.SetActive(true);
			}
			if(super_clicked_mark.activeSelf){
				super_clicked_mark.SetActive(false);
			}
		}else if(super_state==2){
			if(super_ready_mark.activeSelf){
				super_ready_mark.SetActive(false);
			}
			if(!super_clicked_mark.activeSelf){
				super_clicked_mark.SetActive(true);
			}
		}
		// Markers follow the character, the clicked mark spinning at 300 and the ready mark at 50
		// degrees per second.
		super_clicked_mark.transform.position=transform.position;
		super_ready_mark.transform.position=transform.position;
		super_clicked_mark.transform.Rotate(Vector3.up*300*Time.deltaTime,Space.World);
		super_ready_mark.transform.Rotate(Vector3.up*50*Time.deltaTime,Space.World);
						}else{
							if(super_ready_mark.activeSelf){
								super_ready_mark.SetActive(false);
							}
							if(super_clicked_mark.activeSelf){
								super_clicked_mark.SetActive(false);
							}
							showtime=0;
							hidetime=0;
							bushtime=0;
							redtime=0;
							super_state=0;
						}
	}
	/// <summary>
	/// Ignored while a move is running; plays the start sound only when the sound setting is 0,
	/// crossfades "attack" on animator layer 1, faces d and starts a dash when attack_move_dis is
	/// above 0.
	/// </summary>
	public void ani_attack(Vector3 d){
		if (!in_ani_move) {
			if(attack_start_sound && bs_class.player_data.player_settings.sound==0){
				maudio.clip=attack_start_sound;
				maudio.Play();
			}
						animator.CrossFade ("attack", 0.05f, 1);
						lookweight = 0;
						showtime=1;
						transform.forward = d;
						ani_atk_dir = d;
						if (data_con.cha_data.attack_move_dis > 0) {
								ani_move (aim_pos, data_con.cha_data.attack_move_dis, data_con.cha_data.attack_ani_time, 0.3f, data_con.cha_data.attack_move_type, data_con.cha_data.attack_move_break, data_con.cha_data.attack_bullet_push_dis, data_con.cha_data.attack_bullet_push_time, data_con.cha_data.attack_bullet_push_type, transform.forward, transform.forward);
								if (data_con.cha_data.attack_move_type == 2) {
										effect_manager.e.do_effect ("js", transform.position, transform.forward, 0);
								}
						}
			if(netobj && netobj.ismine){
				isreal=true;
				// The id is raised before sending, so sender and receivers share the same
				// attack_id for this shot.
				attack_id++;
				rpc_value r=new rpc_value();
				r.y=transform.eulerAngles.y;
				r.apos=aim_pos;
				r.atid=attack_id;
				r.d=rand_count;
				r.b=bias_rand_count;
				r.u=bullet_id;
				// The table indices sent are the ones current before any bullet of this shot is
				// born, so receivers step through rand_table from the same place.
				netobj.rpc("ani_attack_net",r,1,RPC_TYPE.Others);
			}
				}
	}
	/// <summary>
	/// Copies the sender's yaw, aim, ids and indices; the attack is replayed only when isorg is
	/// nonzero and this object is not owned here, with the direction taken from the restored yaw.
	/// </summary>
	public void ani_attack_net(rpc_value r){
		transform.eulerAngles=new Vector3(transform.eulerAngles.x,r.y,transform.eulerAngles.z);
		aim_pos=r.apos;
		ani_atk_dir=transform.forward;
		attack_id=r.atid;
		rand_count=r.d;
		bias_rand_count=r.b;
		bullet_id=r.u;
		if(r.isorg!=0 && !netobj.ismine){
			ani_attack(ani_atk_dir);
		}
	}
	/// <summary>
	/// Same flow as ani_attack, except it first kills the cached bullets of an earlier super, and
	/// because it passes 1 the sync timer is left as it was.
	/// </summary>
	public void ani_super(Vector3 d){
		if (!in_ani_move) {
			if(super_start_sound && bs_class.player_data.player_settings.sound==0){
				maudio.clip=super_start_sound;
				maudio.Play();
			}
			ani_con_clear_bullet(1);
			animator.CrossFade ("super", 0.1f, 1);
						lookweight = 0;
						showtime=1;
						transform.forward = d;
						ani_sup_dir = d;
						if (data_con.cha_data.super_move_dis > 0) {
								ani_move (aim_pos, data_con.cha_data.super_move_dis, data_con.cha_data.super_ani_time, 0.3f, data_con.cha_data.super_move_type, data_con.cha_data.super_move_break, data_con.cha_data.super_bullet_push_dis, data_con.cha_data.super_bullet_push_time, data_con.cha_data.super_bullet_push_type, transform.forward, transform.forward);
								if (data_con.cha_data.super_move_type == 2) {
										effect_manager.e.do_effect ("js", transform.position, transform.forward, 0);
								}
						}
			if(netobj && netobj.ismine){
				isreal=true;
				super_id++;
				rpc_value r=new rpc_value();
				r.y=transform.eulerAngles.y;
				r.apos=aim_pos;
				r.atid=super_id;
				r.d=rand_count;
				r.b=bias_rand_count;
				r.u=bullet_id;
				netobj.rpc("ani_super_net",r,1,RPC_TYPE.Others);
			}
				}
	}
	public void ani_super_net(rpc_value r){
		transform.eulerAngles=new Vector3(transform.eulerAngles.x,r.y,transform.eulerAngles.z);
		ani_sup_dir=transform.forward;
		aim_pos=r.apos;
		super_id=r.atid;
		rand_count=r.d;
		bias_rand_count=r.b;
		bullet_id=r.u;
		if(r.isorg!=0 && !netobj.ismine){
			ani_super(ani_sup_dir);
		}
	}
	/// <summary>
	/// Starts a red flash and a 1.2 scale punch, and moves the model by up to 0.15 on x and z;
	/// Update eases all of this back.
	/// </summary>
	public void ani_damage(){
		redtime = 1;
		showtime=1;
		transform.localScale = new Vector3 (1.2f,1.2f,1.2f);
		animator.transform.localPosition = new Vector3 (0.15f-Random.value*0.3f, 0,0.15f-Random.value*0.3f);
	}
	public void ani_inbush(){
		bushtime = 1;
	}
	public void ani_hide(){
		hidetime = 1;
	}
	/// <summary>
	/// Resets both animator layers, plays a death effect chosen by whether the team matches the
	/// camera's team, zeroes the timers, paints both colour properties white and hides the markers
	/// and every renderer.
	/// </summary>
	public void ani_dead(){
		animator.Play("idle",0,0);
		animator.Play("empty",1,0);
		isdead = true;
		showtime = 0;
				hidetime = 1;
				if (state_con.team_id == cam_con.team_id) {
					effect_manager.e.do_effect("dm",transform.position,transform.forward,1);
				} else {
					effect_manager.e.do_effect("dmr",transform.position,transform.forward,1);
				}
		showtime = 0;
		hidetime = 0;
		bushtime = 0;
		redtime = 0;
		super_state = 0;
		for(int j=0;j<renders.Length;j++){
			for(int i=0;i<renders[j].materials.Length;i++){
				renders[j].materials[i].SetColor ("_ColorMulti", Color.white);
				renders[j].materials[i].SetColor ("_EmissionAdd", Color.white);
			}
		}
		if(super_ready_mark.activeSelf){
						super_ready_mark.SetActive (false);
						}
		if(super_clicked_mark.activeSelf){
						super_clicked_mark.SetActive (false);
						}
		for (int j=0;j<renders.Length;j++) {
			renders [j].enabled = false;
		}
		ishide = true;
	}
	/// <summary>
	/// Once isdead is false and in_game holds, Update's hiding branch turns the renderers back on,
	/// since ishide was left true and hidetime is 0.
	/// </summary>
	public void ani_reborn(){
		hidetime = 0;
		isdead = false;
	}
	public void ani_break(){
		animator.CrossFade ("empty", 0.1f, 1);
		animator.CrossFade ("idle", 0.1f, 0);
	}
	/// <summary>
	/// Does nothing while a move is running; type 2 moves use the distance to mpos instead of dis,
	/// so the jump lands on the aim point.
	/// </summary>
	public void ani_move(Vector3 mpos,float dis,float time,float cd,int type,int move_break,float p_dis,float p_time,int p_type,Vector3 a_d,Vector3 a_b_d){
		if (!in_ani_move) {
						in_ani_move = true;
						ani_move_start_time = Time.time;
						ani_move_time = time;
						ani_move_cd = cd;
						if (type == 2) {
								ani_move_dis = Vector3.Distance (transform.position, mpos);
						} else {
								ani_move_dis = dis;
						}
						ani_move_type = type;
						ani_move_break = move_break;
						ani_move_push_dis = p_dis;
						ani_move_push_time = p_time;
						ani_move_push_type = p_type;
						a_d = a_d.normalized;
						a_b_d = a_b_d.normalized;
						// Directions are normalised first and only then lose y, so a tilted
						// direction gives a shorter flat vector and a slower move.
						ani_move_dir = new Vector3 (a_d.x, 0, a_d.z);
						ani_move_body_dir = new Vector3 (a_b_d.x, 0, a_b_d.z);
				}
	}
	/// <summary>
	/// Called through ani_ik_con's animation event: id 0 fires from attack_point1, any other id
	/// from attack_point2, and the body turns back to the direction saved by ani_attack.
	/// </summary>
	public void ani_born_attack_bullet(int id){
				if(attack_sound && bs_class.player_data.player_settings.sound==0){
			maudio.clip=attack_sound;
			maudio.Play();
		}
		transform.forward = ani_atk_dir;
		showtime=1;
		for (int i=0;i<data_con.cha_data.attack_bullet_count;i++) {
			bullet_id++;
						if (data_con.cha_data.attack_bullet_count > 1) {
								// Fan spread: with attack_bullet_angel 30 and 3 bullets the yaws
								// are -15, 0 and 15, plus rand_table[rand_count] times
								// attack_angel/5 of jitter; a single bullet skips the division by
								// count minus 1.
								attack_point1.localEulerAngles = new Vector3 (0, data_con.cha_data.attack_bullet_angel * -0.5f + (data_con.cha_data.attack_bullet_angel / (data_con.cha_data.attack_bullet_count - 1)) * i + rand_table [rand_count] * (data_con.cha_data.attack_angel / 5), 0);
						} else {
								attack_point1.localEulerAngles = new Vector3 (0, rand_table [rand_count] * (data_con.cha_data.attack_angel / 5), 0);
						}
						if (attack_point2) {
								// The second point copies the first's angle, so either muzzle
								// fires the same pattern.
								attack_point2.localEulerAngles = attack_point1.localEulerAngles;
						}
						GameObject n;
						if (id == 0) {
								n = Instantiate (attack_bullet_prefab, attack_point1.position, attack_point1.rotation);
						} else {
								n = Instantiate (attack_bullet_prefab, attack_point2.position, attack_point2.rotation);
						}
						bullet_con b = n.GetComponent<bullet_con> ();
						// Damage includes attack_add; speed jitter is attack_speed_bias times
						// rand_table[bias_rand_count] times 0.2; attack_id and bullet_id tag the
						// bullet for matching across the network.
						b.setup_bullet (data_con.cha_data.attack_damage + attack_add, data_con.cha_data.attack_dis, data_con.cha_data.attack_speed, data_con.cha_data.attack_speed_bias * rand_table [bias_rand_count] * 0.2f, data_con.cha_data.attack_life, aim_pos, data_con.cha_data.attack_bullet_push_dis, data_con.cha_data.attack_bullet_push_time, data_con.cha_data.attack_bullet_push_type, data_con.cha_data.attack_toxic_damage, data_con.cha_data.attack_toxic_time, this, state_con.team_id, isreal, attack_id, bullet_id, 0);
						n.SetActive (true);
			// Both indices advance once per bullet and wrap: in a 20-entry table, index 19 goes to
			// 0.
			if(rand_count>=rand_table.Length-1){
				rand_count=0;
			}else{
				rand_count++;
			}
			if(bias_rand_count>=rand_table.Length-1){
				bias_rand_count=0;
			}else{
				bias_rand_count++;
			}
				}
		// The muzzle effect plays only at the effect point matching id, and only when the array
		// has that entry.
		if (id == 0 && attack_effect_point.Length>0) {
						effect_manager.e.do_effect (attack_effect_fun, attack_effect_point [id].transform.position, attack_effect_point [id].transform.forward, 0);
				}
		if (id == 1 && attack_effect_point.Length>1) {
			effect_manager.e.do_effect (attack_effect_fun, attack_effect_point [id].transform.position, attack_effect_point [id].transform.forward, 0);
				}
	}
	/// <summary>
	/// Same as ani_born_attack_bullet, using the super points, stats, super_add and super_id.
	/// </summary>
	public void ani_born_super_bullet(int id){
		if(super_sound && bs_class.player_data.player_settings.sound==0){
			maudio.clip=super_sound;
			maudio.Play();
		}
		transform.forward = ani_sup_dir;
		showtime=1;
		for (int i=0;i<data_con.cha_data.super_bullet_count;i++) {
			bullet_id++;
			if(data_con.cha_data.super_bullet_count>1){
				super_point1.localEulerAngles = new Vector3 (0,data_con.cha_data.super_bullet_angel*-0.5f+(data_con.cha_data.super_bullet_angel/(data_con.cha_data.super_bullet_count-1))*i+rand_table[rand_count]*(data_con.cha_data.super_angel/5),0);
			}else{
				super_point1.localEulerAngles = new Vector3 (0,rand_table[rand_count]*(data_con.cha_data.super_angel/5),0);
			}
			if(super_point2){
				super_point2.localEulerAngles=super_point1.localEulerAngles;
			}
			GameObject n;
			if(id==0){
						n = Instantiate (super_bullet_prefab, super_point1.position, super_point1.rotation);
			}else{
						n = Instantiate (super_bullet_prefab, super_point2.position, super_point2.rotation);
			}
			bullet_con b = n.GetComponent<bullet_con> ();
						b.setup_bullet(data_con.cha_data.super_damage+super_add,data_con.cha_data.super_dis,data_con.cha_data.super_speed,data_con.cha_data.super_speed_bias*rand_table[bias_rand_count]*0.2f,data_con.cha_data.super_life,aim_pos,data_con.cha_data.super_bullet_push_dis,data_con.cha_data.super_bullet_push_time,data_con.cha_data.super_bullet_push_type,data_con.cha_data.super_toxic_damage,data_con.cha_data.super_toxic_time,this,state_con.team_id,isreal,super_id,bullet_id,0);
			n.SetActive(true);
			if(rand_count>=rand_table.Length-1){
				rand_count=0;
			}else{
				rand_count++;
			}
			if(bias_rand_count>=rand_table.Length-1){
				bias_rand_count=0;
			}else{
				bias_rand_count++;
			}
		}
		if (id == 0 && super_effect_point.Length>0) {
						effect_manager.e.do_effect (super_effect_fun, super_effect_point [id].transform.position, super_effect_point [id].transform.forward, 0);
				}
		if (id == 1 && super_effect_point.Length>1) {
						effect_manager.e.do_effect (super_effect_fun, super_effect_point [id].transform.position, super_effect_point [id].transform.forward, 0);
				}
	}


	/// <summary>
	/// Turns on one colour mark and the matching ready-marker variant: green and owner for this
	/// player, blue and team for a teammate, red and enemy otherwise; state_con is fetched here so
	/// this works even before Start runs.
	/// </summary>
	public void ani_setup_cha_mark(){
		cha_mark_green.SetActive(false);
		cha_mark_blue.SetActive(false);
		cha_mark_red.SetActive(false);
		state_con=GetComponent<state_con>();
		super_ready_team.SetActive(false);
		super_ready_owner.SetActive(false);
		super_ready_enemy.SetActive(false);
		if(state_con.player_id==cam_con.player_id){
			cha_mark_green.SetActive(true);
			super_ready_owner.SetActive(true);
		}else if(state_con.team_id==cam_con.team_id){
			cha_mark_blue.SetActive(true);
			super_ready_team.SetActive(true);
		}else{
			cha_mark_red.SetActive(true);
			super_ready_enemy.SetActive(true);
		}
	}
	/// <summary>
	/// Each registration restarts the 0.5 s quiet period that check_bullet_cache waits for.
	/// </summary>
	public void ani_cache_bullet(bullet_con b){
		pre_bullet_super.Add(b);
		last_bullet_change_time = Time.time;
	}
	/// <summary>
	/// Owner only: after 0.5 s without change, live cached bullets are packed with positions in
	/// hundredths, e.g. x 3.456 becomes 346, sent if any exist, and the timer is moved 999 s ahead
	/// so nothing is sent again until the next change.
	/// </summary>
	public void check_bullet_cache(){
		if(Time.time-last_bullet_change_time>0.5f && netobj && netobj.ismine){
			List<bullet_net> bui=new List<bullet_net>();
				for(int i=0;i<pre_bullet_super.Count;i++){
				if(pre_bullet_super[i]!=null) {
					bullet_net b=new bullet_net();
					b.pid=state_con.player_id;
					b.nm=pre_bullet_super[i].prefab_name;
					b.atid=pre_bullet_super[i].attack_id;
					b.buid=pre_bullet_super[i].bullet_id;
					b.posx = (int)(Mathf.Round(pre_bullet_super[i].transform.position.x*100));
					b.posz = (int)(Mathf.Round(pre_bullet_super[i].transform.position.z*100));
					b.hp=pre_bullet_super[i].hp;
					bui.Add(b);
				}
			}
			if(bui.Count>0){
				netobj.netobj_update_bullet(bui);
			}
			last_bullet_change_time = Time.time+999;

		}
	}
	/// <summary>
	/// Kills every live cached bullet and empties the list; any value but 1 also restarts the 0.5 s
	/// wait.
	/// </summary>
	public void ani_con_clear_bullet(int change_soon){
		for(int i=0;i<pre_bullet_super.Count;i++){
			if(pre_bullet_super[i]!=null) {
				pre_bullet_super[i].net_dead();
			}
		}
		pre_bullet_super.Clear();
		if(change_soon!=1){
			last_bullet_change_time = Time.time;
		}

	}
	/// <summary>
	/// Finds the bullet by attack_id and bullet_id and sets its x and z from hundredths and its hp;
	/// with no match it loads "cha/" plus nm from Resources at y 0.05 with super stats and a final
	/// flag of 1.
	/// </summary>
	public void ani_con_set_bullet_net(string nm,int atid,int buid,int posx,int posz,int hp){
		bool found=false;
		for(int i=0;i<pre_bullet_super.Count;i++){
			if(pre_bullet_super[i]!=null) {
				if(pre_bullet_super[i].attack_id==atid && pre_bullet_super[i].bullet_id==buid){
					pre_bullet_super[i].transform.position=new Vector3(posx*0.01f,pre_bullet_super[i].transform.position.y,posz*0.01f);
					pre_bullet_super[i].hp=hp;
					found=true;
					break;
				}
			}
		}
		if(!found){
					GameObject n = Instantiate ((GameObject)Resources.Load("cha/"+nm), new Vector3(posx*0.01f,0.05f,posz*0.01f), transform.rotation);
					bullet_con b = n.GetComponent<bullet_con> ();
					b.setup_bullet(data_con.cha_data.super_damage,data_con.cha_data.super_dis,data_con.cha_data.super_speed,data_con.cha_data.super_speed_bias*rand_table[bias_rand_count]*0.2f,data_con.cha_data.super_life,b.transform.position,data_con.cha_data.super_bullet_push_dis,data_con.cha_data.super_bullet_push_time,data_con.cha_data.super_bullet_push_type,data_con.cha_data.super_toxic_damage,data_con.cha_data.super_toxic_time,this,state_con.team_id,netobj.ismine,atid,buid,1);
		}
	}
	/// <summary>
	/// While moving with ani_move_break 1, touching a collider tagged "wall" that has a block_mark
	/// tells it to die, passing true only on the owning client.
	/// </summary>
	void OnCollisionEnter(Collision collision){
		if(in_ani_move && ani_move_break==1 && collision.collider.transform.tag=="wall"){
			block_mark b=collision.collider.transform.GetComponent<block_mark>();
			if(b){
				if(netobj && netobj.ismine){
					b.tell_block_dead(true);
				}else{
					b.tell_block_dead(false);
				}
			}
		}
	}

}
/// <summary>
/// One cached bullet as sent over the network; posx and posz are world coordinates times 100,
/// rounded.
/// </summary>
[System.Serializable]
public class bullet_net{
	public int pid;
	public string nm;
	public int atid;
	public int buid;
	public int posx;
	public int posz;
	public int hp;
}
