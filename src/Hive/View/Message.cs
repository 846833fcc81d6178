/*
 * Floating text that drifts upward and fades out. Each Update call counts the timer down by the
 * frame's elapsed time, lifts the text by 15 units per second, and sets Opacity to the remaining
 * share of Duration. For example, 0.5 s into a 2 s message, Opacity is 0.75. ResetDuration
 * restarts the fade.
 */
using Microsoft.Xna.Framework;

public class Message
{
    private const float RiseSpeed = 15f;
    private TimeSpan timer;

    public string Text { get; set; }
    public Vector2 Position { get; set; }
    public TimeSpan Duration { get; set; }
    public float Opacity { get; set; }
    public static int MaxCurrentMessages = 5;

    public Message(string text, Vector2 position, TimeSpan duration)
    {
        Text = text;
        Position = position;
        Duration = duration;
        timer = duration;
    }

    public void Update(GameTime gameTime)
    {
        timer -= gameTime.ElapsedGameTime;
        // Rise the text position slightly over time
        Position = new Vector2(Position.X, Position.Y - RiseSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds);

        // Fade out the message
        Opacity = MathHelper.Clamp((float)timer.TotalSeconds / (float)Duration.TotalSeconds, 0f, 1f);
        // Forces zero opacity once time is up, even when a zero Duration makes the ratio
        // undefined.
        if (timer <= TimeSpan.Zero)
        {
            Opacity = 0;
        }
    }

    public void ResetDuration()
    {
        timer = Duration;
    }

    public bool IsExpired => timer <= TimeSpan.Zero;

}
