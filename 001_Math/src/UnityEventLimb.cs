/*
 * Concrete UnityEvent types that carry a Limb, a Limb with a flag, or an int with a flag.
 */
using UnityEngine.Events;

public class UnityEventLimb : UnityEvent<Limb>
{

}

public class UnityEventLimbBool : UnityEvent<Limb, bool>
{
    
}

public class UnityEventIntBool : UnityEvent<int, bool>
{
    
}
