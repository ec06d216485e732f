/*
 * Declares small value types that each bundle a few strings, or a variable name with an integer
 * amount, plus a component whose Start and Update do nothing. The structs have no behaviour beyond
 * their constructors, so whatever reads them decides what the strings mean. Of these structs, only
 * SoundEffect is marked serializable, so only it can be stored by Unity's serializer or shown in
 * the inspector.
 */
using UnityEngine;


[System.Serializable]
public struct SoundEffect {
    public string type;
    public string sound;

    public SoundEffect(string type, string sound) {
        this.type = type;
        this.sound = sound;
    }

    /// <summary>
    /// Shorthand constructor that fixes the type to "once", so new SoundEffect("x") equals new
    /// SoundEffect("once", "x").
    /// </summary>
    public SoundEffect(string sound) {
        this.type = "once";
        this.sound = sound;
    }
}

public struct GestureEffect {
    public string gesture;
    public string variable;
    public string image;

    public GestureEffect(string gesture, string variable, string image) {
        this.gesture = gesture;
        this.variable = variable;
        this.image = image;
    }
}

public struct AnimationEffect {
    public string action;
    public string trigger;

    public AnimationEffect(string action, string trigger) {
        this.action = action;
        this.trigger = trigger;
    }
}

public struct TapEffect {
    public string trigger;

    public TapEffect(string trigger) {
        this.trigger = trigger;
    }
}

/// <summary>
/// SkillVariable, TraitVariable, RetinueVariable and DamageVariable share the same name-and-integer
/// layout. Because they are separate types, a value of one kind cannot be passed where another kind
/// is expected.
/// </summary>
public struct SkillVariable {
    public string variable;
    public int value;

    public SkillVariable(string variable, int value) {
        this.variable = variable;
        this.value = value;
    }
}

public struct TraitVariable {
    public string variable;
    public int value;

    public TraitVariable(string variable, int value) {
        this.variable = variable;
        this.value = value;
    }
}

public struct RetinueVariable {
    public string variable;
    public int value;

    public RetinueVariable(string variable, int value) {
        this.variable = variable;
        this.value = value;
    }
}

public struct DamageVariable {
    public string variable;
    public int value;

    public DamageVariable(string variable, int value) {
        this.variable = variable;
        this.value = value;
    }
}

/// <summary>
/// Same name-and-integer pair, with an extra flavour string attached.
/// </summary>
public struct RelationVariable {
    public string variable;
    public int value;
    public string flavour;

    public RelationVariable(string variable, int value, string flavour) {
        this.variable = variable;
        this.value = value;
        this.flavour = flavour;
    }
}

/// <summary>
/// Attaching this component adds no behaviour, because both lifecycle methods are empty.
/// </summary>
public class ActionHelper: MonoBehaviour {
    // Start is called before the first frame update
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }
}
