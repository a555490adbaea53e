/*
 * Shows a frame-rate, ping and elapsed-time line in a text mesh that is hidden at start, refreshed
 * once per second.
 */
using UnityEngine;


public class showfps : MonoBehaviour
{
    public TextMesh tm;
    public int frame_count = 0;
    public string fpsstr;
    public static int fps = 0;
    int check_count = 0;
    int total_frame = 0;
    void Start()
    {
        if (tm)
        {
            tm.gameObject.SetActive(false);
        }
        InvokeRepeating("check_fps", 0f, 1f);
    }
    void check_fps()
    {
        frame_count = 0;
        check_count += 1;
        // Average frames per second over a window of up to five seconds; for example, 180 frames
        // after 3 checks gives 60. After the fifth check the window restarts.
        fps = total_frame / check_count;
        if (check_count >= 5)
        {
            check_count = 0;
            total_frame = 0;
        }
        fpsstr = "FPS: " + fps.ToString() + "  ping: " + lanridex_client_manager.pingms.ToString() + "ms  ti.ti: " + Mathf.Round(Time.time).ToString();
        if (tm)
        {
            tm.text = fpsstr;
        }
    }
    void Update()
    {
        total_frame += 1;
    }
}
