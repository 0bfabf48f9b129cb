using UnityEngine;

public interface IManagable
{
    // Anything added to the manager needs to at least have these methods.
    void Destroy();
    /// <summary>
    /// deltaTime is the elapsed time, as in Timer and Tween.
    /// </summary>
    void Update(float deltaTime);
    void Render();
    void Reset();
}
