using UnityEngine;

public class SkillNamePanel : MonoBehaviour
{
    public UILabel label_;

    public string Text { get { return label_.text; } set { label_.text = value; } }

    public float Duration { get; set; }

    protected float time;

    void Start()
    {
        time = 0;
    }
    void Update()
    {
        time += Time.deltaTime;
        if (time > Duration)
        {
            Destroy(gameObject);
        }
    }
}
