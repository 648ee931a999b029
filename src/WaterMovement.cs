using System;
using UnityEngine;

// Moves a uv texture over time to simulate moving water
[Serializable]
public class WaterMovement : MonoBehaviour {
    public bool giveDelay = true; // uncheck to play animation straight away, check to give a delay
    public float constantDelay; // used to keep the water animation in sync over all versions
    public float maxDelay = 0.3f; // use max and min delay with giveDelay checked to have a random position for the animation
    public float minDelay = 0.8f;
    public float animationDelay = 0; // figured out by the program depending on whether giveDelay is checked or not
    public float currentTime = 0;
    public float speed = 0.7f; // speed of the water

    public virtual void Awake() {
        // Random.Range with float bounds accepts min above max, as with these defaults.
        if(giveDelay)
            constantDelay = UnityEngine.Random.Range(minDelay, maxDelay);
    }

    public virtual void Update() {
        if(giveDelay && animationDelay < constantDelay)
            animationDelay += Time.deltaTime;
        else {
            currentTime += Time.deltaTime;
            float offSet = currentTime * speed * 0.15f; // increment speed by time..0.15f is just a constant for movement
            
            // Offset reaches 1 after currentTime * speed * 0.15 passes 1; at speed 0.7 that is
            // about 9.5 seconds. Clamping to 1 shows the last frame, then the next cycle restarts
            // from near 0.
            if(offSet > 1) {
                offSet = 1;
                currentTime = 0;

                // Keeping the delay spent lets the water scroll straight into each new cycle.
                if(giveDelay)
                    animationDelay = constantDelay;
            }
            
            gameObject.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, offSet);
        }
    }
}
