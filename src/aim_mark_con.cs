/*
 * Draws a ground aim marker in one of four shapes: a straight line, a fan, an arc to a landing
 * area, or a line with one bounce. A caller invokes show_aim_mark, which tints the shared
 * material, caches the shape values and switches the active root objects only when the shape type
 * changes. Update reads those cached values and redraws the marker for 0.1 seconds after the
 * latest call. After that it parks every root far below the origin, so the marker disappears
 * unless it is requested again each frame.
 */
using UnityEngine;

public class aim_mark_con : MonoBehaviour
{
    public Transform ball_line;
    public Transform ball_area;
    public LayerMask defult_layer;
    public LayerMask throgh_layer;

    public Transform fan_bone_0;
    public Transform fan_bone_1;

    public GameObject root_line;
    public GameObject root_fan;
    public GameObject root_ball;
    public GameObject root_bounce_line;
    public GameObject root_bounce_line2;


    public Renderer mark_render;
    public Color no_bullet_color;
    public Color has_bullet_color;
    public Color super_color;

    public float in_aim_time;
    public int cache_hittype;
    public float cache_width;
    public float cache_range;
    public float cache_angel;
    public Vector3 cache_pos;
    public Vector3 cache_dir;
    public Vector3 cache_cha_pos;
    /// <summary>
    /// Starting at 99 makes the first show_aim_mark call with any type from 0 to 3 differ from the
    /// cached type, so the active states get applied once.
    /// </summary>
    public int cache_type = 99;
    void Start()
    {
        // Unparenting keeps the marker's world pose independent of its owner, because Update
        // places it from cache_cha_pos and cache_dir.
        this.transform.parent = null;
    }

    // Update is called once per frame
    void Update()
    {
        // The marker is drawn only while the last request is less than 0.1 seconds old. For
        // example, with a call at 5.00, a frame at 5.08 draws and a frame at 5.12 hides.
        if(Time.time - in_aim_time < 0.1f)
        {
            this.transform.position = cache_cha_pos; 
            this.transform.forward = cache_dir; 
            // Every root follows the marker, including the inactive ones, so switching type never
            // shows a shape at a stale spot.
            root_line.transform.position = this.transform.position;  
            root_fan.transform.position = this.transform.position;  
            root_ball.transform.position = this.transform.position; 
            root_bounce_line.transform.position = this.transform.position;
            root_bounce_line2.transform.position = this.transform.position;
            if(cache_type == 0)
            {
                RaycastHit hit;
                if(cache_hittype == 0)
                {
                    // The ray starts 0.8 above the marker and is limited to cache_range. A hit
                    // shortens the line's local z scale to the hit distance. Hittype 0 tests
                    // defult_layer, 1 tests throgh_layer, and 2 skips the ray and uses the full
                    // range; any other value leaves the scale as it was.
                    if(Physics.Raycast(this.transform.position + Vector3.up*0.8f,this.transform.forward,out hit,cache_range,defult_layer,QueryTriggerInteraction.Ignore))
                    {
                       root_line.transform.localScale = new Vector3(cache_width,1,hit.distance); 
                    }else{
                       root_line.transform.localScale = new Vector3(cache_width,1,cache_range); 
                    }
                }else if(cache_hittype == 1)
                {
                    if(Physics.Raycast(this.transform.position + Vector3.up*0.8f,this.transform.forward,out hit,cache_range,throgh_layer,QueryTriggerInteraction.Ignore))
                    {
                       root_line.transform.localScale = new Vector3(cache_width,1,hit.distance); 
                    }else{
                       root_line.transform.localScale = new Vector3(cache_width,1,cache_range); 
                    }
                }else if(cache_hittype == 2)
                {
                       root_line.transform.localScale = new Vector3(cache_width,1,cache_range); 
                }
            }else if(cache_type == 1)
            {
                // The fan is scaled by range on x and z. The two bones open by half the angle each
                // way, so an angle of 90 gives +45 and -45 about local z.
                root_fan.transform.localScale = new Vector3(cache_range,1,cache_range); 
                fan_bone_0.localEulerAngles = new Vector3(0,0,cache_angel/2); 
                fan_bone_1.localEulerAngles = new Vector3(0,0,-cache_angel/2); 
            }else if(cache_type == 2)
            {
                // Height is dropped, so range is the horizontal distance to apos. A target 6 ahead
                // and 2 up gives range 6 and a ball_line scale of (1, 3+4.2, 6).
                Vector3 dir = cache_pos-this.transform.position;
                dir.y = 0;
                float range = dir.magnitude;
                ball_line.transform.localScale = new Vector3(1,3+range*0.7f,range);
                // Hittype 0 keeps the area at width. Other values grow it with distance: with
                // range 6 and width 2, the area is (1+1.8)*2 = 5.6.
                if(cache_hittype == 0)
                {
                    ball_area.transform.localScale = new Vector3(cache_width,1,cache_width);
                }else{
                    ball_area.transform.localScale = new Vector3((1+range*0.3f)*cache_width,1,(1+range*0.3f)*cache_width);

                }
                ball_area.transform.localPosition = new Vector3(0,0,range);
                root_ball.transform.forward = dir; 
            }else if(cache_type == 3)
            {
                RaycastHit hit;
                // On a hit, the second segment starts at the hit point with y set to 0 and points
                // along the reflection about the surface normal. It may use only the leftover
                // range: a range of 10 with a hit at 4 leaves at most 6. On a miss, the second
                // segment is parked.
                if(Physics.Raycast(this.transform.position + Vector3.up*0.8f,this.transform.forward,out hit,cache_range,throgh_layer,QueryTriggerInteraction.Ignore))
                {
                   root_bounce_line.transform.localScale = new Vector3(cache_width,1,hit.distance); 

                   RaycastHit hit2;

                   root_bounce_line2.transform.position = new Vector3(hit.point.x,0,hit.point.z);
                   root_bounce_line2.transform.forward = Vector3.Reflect(this.transform.forward,hit.normal);

                   if(Physics.Raycast(hit.point,Vector3.Reflect(this.transform.forward,hit.normal),out hit2,cache_range - hit.distance,throgh_layer,QueryTriggerInteraction.Ignore))
                    {
                       root_bounce_line2.transform.localScale = new Vector3(cache_width,1,hit2.distance); 
                    }else{
                       root_bounce_line2.transform.localScale = new Vector3(cache_width,1,cache_range - hit.distance); 
                    }
                }else{
                    root_bounce_line.transform.localScale = new Vector3(cache_width,1,cache_range); 
                    root_bounce_line2.transform.position = new Vector3(0,0,0)  -Vector3.up*111;
                }
            }
        }else{
            // Parking at (0, -111, 0) hides the roots without deactivating them, so
            // show_aim_mark's active states stay untouched.
            root_line.transform.position = new Vector3(0,0,0) - Vector3.up*111;
            root_fan.transform.position = new Vector3(0,0,0)  - Vector3.up*111;
            root_ball.transform.position = new Vector3(0,0,0) - Vector3.up*111;
            root_bounce_line.transform.position = new Vector3(0,0,0)  -Vector3.up*111;
            root_bounce_line2.transform.position = new Vector3(0,0,0)  -Vector3.up*111;
        }
    }

    /// <summary>
    /// hasbullet 0 and 1 pick their own colors, and any other value gives super_color. Setting the
    /// color on sharedMaterial changes it for every renderer using that material.
    /// </summary>
    public void show_aim_mark(int type,int hittype ,float width, float range, float angel,Vector3 apos,Vector3 dir,Vector3 cpos,int hasbullet)
    {
        if(hasbullet == 0)
        {
            mark_render.sharedMaterial.SetColor("_TintColor",no_bullet_color);  
        }else if(hasbullet == 1)
        {
            mark_render.sharedMaterial.SetColor("_TintColor",has_bullet_color);  
        }else{
            mark_render.sharedMaterial.SetColor("_TintColor",super_color);  
        }
        // This timestamp reopens Update's 0.1 second drawing window.
        in_aim_time = Time.time;
        // The line is padded by 0.4 and the fan by 0.9 beyond the given range, on every call;
        // active states are applied only when the type changes.
        cache_range = range + (type == 0 ? 0.4f : type == 1 ? 0.9f : 0f);
        // A type outside 0 to 3 is still cached, but the previous active states remain and Update
        // draws no shape for it.
        if(cache_type != type)
        {
            cache_type = type;
            if(type == 0)
            {
                root_line.SetActive(true);
                root_fan.SetActive(false);
                root_ball.SetActive(false);
                root_bounce_line.SetActive(false);
                root_bounce_line2.SetActive(false);
            }else if(type == 1)
            {
                root_line.SetActive(false);
                root_fan.SetActive(true);
                root_ball.SetActive(false);
                root_bounce_line.SetActive(false);
                root_bounce_line2.SetActive(false);

            }else if(type == 2) 
            {
                root_line.SetActive(false);
                root_fan.SetActive(false);
                root_ball.SetActive(true);
                root_bounce_line.SetActive(false);
                root_bounce_line2.SetActive(false);

            }else if(type == 3)
            {
                root_line.SetActive(false);
                root_fan.SetActive(false);
                root_ball.SetActive(false);
                root_bounce_line.SetActive(true);
                root_bounce_line2.SetActive(true);

            }
        }
        // Update reads these each frame. apos is used only by type 2 and angel only by type 1,
        // while dir becomes the marker's forward.
        cache_width = width;
        cache_pos = apos;
        cache_angel = angel;
        cache_dir = dir;
        cache_cha_pos = cpos;
        cache_hittype = hittype;

    }
}
