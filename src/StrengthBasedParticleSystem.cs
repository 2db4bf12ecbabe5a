using System;
using UnityEngine;


/// <summary>
/// This class is the main class of the Strenght based particle system..
/// To use this classs, first isntantiate a new instance using the CreateInstance() function, then work with that instance.
/// <summary>
[Serializable]
public class StrengthBasedParticleSystem {
    #region Public members
    public ParticleSystemConfiguration[] particleConfigurations;

    public AnimationCurve strengthToRateModifier;
    
    public AnimationCurve strengthToSpeedModifier;
    
    public AnimationCurve strengthToSizeModifier;

    public AnimationCurve strengthToShapeSizeModifier;
    #endregion

    #region Protected and private members
    // The gameobject that is the root of all strength based particle systems spawned using
    // this class.
    Transform _transform;
    /// <summary>
    /// Reading this property creates the scene objects on first use, so calling any method without
    /// an explicit Setup still works with the default name.
    /// </summary>
    public Transform transform
    {
        get
        {
            if(_transform == null) {
                Setup();
            }
            return _transform;
        }
    }
    
    ParticleSystemWrapper[] _particleSystems;
    #endregion

    #region Public actions
    /// <summary>
    /// Call this method to turn this StrengthBasedParticleSystem into usuable state.
    /// if name is null the name is set to 'StrengthBasedParticleSystem' by default.
    /// if usePrefabLocalTransform is true the root transform of this StrengthBasedParticleSystem will take the local transform of the particleSystemPrefab.
    /// <summary>
    public void Setup(string name = null, bool usePrefabLocalTransform = false) {
        if (_transform != null) {
            // A later Setup reactivates an instance hidden by Free instead of creating a second
            // root.
            if (!transform.gameObject.activeSelf) transform.gameObject.SetActive(true);
            return;
        }

        _transform = new GameObject(name != null ? name : "StrengthBasedParticleSystem").transform;
        // New roots are parked far below the scene until a play or emit call moves them.
        _transform.position = Vector3.down * 42f;
        _particleSystems = new ParticleSystemWrapper[particleConfigurations.Length];
        for (int i = 0; i < particleConfigurations.Length; i++) {
            ParticleSystemConfiguration particleConfiguration = particleConfigurations[i];             
            GameObject particlePrefab = particleConfiguration.particleSystemPrefab.gameObject;
            AnimationCurve rateCurve = null;
            // An empty curve counts as no curve, so the rate comes from the prefab's emission
            // module.
            if(particleConfiguration.optionalEmissionRateCurve.length > 0) {
                rateCurve = particleConfiguration.optionalEmissionRateCurve;
            }
            // Spawned at the root's position through the transform property; _transform is already
            // assigned, so this cannot recurse into Setup.
            ParticleSystem instantiatedParticleSystem = GameObject.Instantiate(particlePrefab, transform.position, particlePrefab.transform.rotation).GetComponent<ParticleSystem>();
            instantiatedParticleSystem.transform.parent = transform;
            if(usePrefabLocalTransform)
            {
                instantiatedParticleSystem.transform.localPosition = particlePrefab.transform.localPosition;
                instantiatedParticleSystem.transform.localRotation = particlePrefab.transform.localRotation;
                instantiatedParticleSystem.transform.localScale = particlePrefab.transform.localScale;
            }

            ParticleSystemWrapper particleSystemWrapper = new ParticleSystemWrapper(instantiatedParticleSystem, rateCurve);
            // A blend of 0 or less leaves the prefab's own start colours in place.
            if(particleConfiguration.colorBlendAmount > 0) {
                particleSystemWrapper.SetStartColor(particleConfiguration.customStartColor, particleConfiguration.colorBlendAmount);
            }
            _particleSystems[i] = particleSystemWrapper;
        }
    }

    /// <summary>
    /// This function creates an instance of StrengthBasedParticleSystem. An instance is to use just like normal instaiate.
    /// This instance can be assigned in your own loacl variable.
    /// The name and usePrefabLocalTransfor are the arguments you are serializing to the constructtor.
    /// <summary>
    public StrengthBasedParticleSystem CreateInstance(string name = null, bool usePrefabLocalTransform = false)
    {
        // Curves and configurations are shared by reference with this template, not copied;
        // editing them on one affects the other.
        StrengthBasedParticleSystem instance = new StrengthBasedParticleSystem();
        instance.strengthToRateModifier = this.strengthToRateModifier;
        instance.strengthToSizeModifier = this.strengthToSizeModifier;
        instance.strengthToSpeedModifier = this.strengthToSpeedModifier;
        instance.strengthToShapeSizeModifier = this.strengthToShapeSizeModifier;
        instance.particleConfigurations = this.particleConfigurations;
        instance.Setup(name, usePrefabLocalTransform);
        return instance;
    }

    /// <summary>
    /// Determines whether this has been already been instantiated.
    /// <summary>
    /// <returns><c>true</c> if this instance has been instantiated; otherwise, <c>false</c>.</returns>
    public bool HasBeenInstantiated()
    {
        return _transform != null;
    }

    /// <summary>
    /// Looping for the stated point for the stated point of the time.
    /// <summary>
    public void Loop(Vector3 position, Quaternion rotation, bool isLooping)
    {
        transform.position = position;
        transform.rotation = rotation;

        for (int i = 0; i < _particleSystems.Length; i++)
        {
            ParticleSystem particleSystem = _particleSystems[i].particleSystem;

            // The true argument includes child systems, so sub-emitters start and stop with their
            // parent.
            if (isLooping)
                particleSystem.Play(true);
            else
                particleSystem.Stop(true);
        }
    }

    /// <summary>
    /// Particles the system is played once at the stated point
    /// <summary>
    public void PlayOnce(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;

        for (int i = 0; i < _particleSystems.Length; i++)
        {
            ParticleSystem particleSystem = _particleSystems[i].particleSystem;
            particleSystem.Play(true);
        }
    }

    /// <summary>
    /// Plays the particle system via strength. To use this function you will need to parse your value in
    /// the AnimationCurves present on the Editor.
    /// <summary>
    public void Play(float strength)
    {
        if (_transform == null) Setup();
        // An empty curve means a modifier of 1, so an unassigned curve leaves that property
        // unscaled.
        float rate = strengthToRateModifier.length > 0 ?
            strengthToRateModifier.Evaluate(strength) : 1;
        float speed = strengthToSpeedModifier.length > 0 ?
            strengthToSpeedModifier.Evaluate(strength) : 1;
        float size = strengthToSizeModifier.length > 0 ?
            strengthToSizeModifier.Evaluate(strength) : 1;
        float shapeSize = strengthToShapeSizeModifier.length > 0 ?
            strengthToShapeSizeModifier.Evaluate(strength) : 1;

        for (int i = 0; i < _particleSystems.Length; i++)
        {
            _particleSystems[i].Play(rate, speed, size, shapeSize);
        }
    }

    /// <summary>
    /// Plays the particle system via strength. To use this function you will need to parse your value in
    /// the AnimationCurves present on the Editor.
    /// The position and rotation of the point for the Start.
    /// <summary>
    public void Play(Vector3 position, Quaternion rotation, float strength)
    {
        transform.position = position;
        transform.rotation = rotation;
        Play(strength);
    }

    /// <summary>
    /// Emit the particle system via strength. To use this function you will need to parse your value in
    /// the AnimationCurves present on the Editor.
    /// <summary>
    public void Emit(float strength)
    {
        if (_transform == null) Setup();
        float rate = strengthToRateModifier.length > 0 ?
            strengthToRateModifier.Evaluate(strength) : 1;
        float speed = strengthToSpeedModifier.length > 0 ?
            strengthToSpeedModifier.Evaluate(strength) : 1;
        float size = strengthToSizeModifier.length > 0 ?
            strengthToSizeModifier.Evaluate(strength) : 1;
        float shapeSize = strengthToShapeSizeModifier.length > 0 ?
            strengthToShapeSizeModifier.Evaluate(strength) : 1;

        for (int i = 0; i < _particleSystems.Length; i++)
        {
            _particleSystems[i].Emit(rate, speed, size, shapeSize);
        }
    }

    /// <summary>
    /// Emit the particle system via strength. To use this function you will need to parse your value in
    /// the Animation Curves present on the Editor.
    /// The Position and Rotaion of the point for the Start
    /// <summary>
    public void Emit(Vector3 position, Quaternion rotation, float strength)
    {
        transform.position = position;
        transform.rotation = rotation;
        Emit(strength);
    }

    /// <summary>
    /// This is a disclaimer to make the class un Managed.
    /// When this instance is not in use. Call this function to make the class useable again
    /// by calling the Setup.
    /// <summary>
    public void Free()
    {
        // The parent check compares _transform with itself through the property, so this is true
        // whenever the instance exists and unparents the root before hiding it.
        if(_transform != null && _transform.parent != transform)
        {
            _transform.parent = null; //reset parent
            _transform.position = Vector3.down * 42;
            _transform.gameObject.SetActive(false);
        }
    }

    public void SetColors(Color[] colors) {
        // Setup creates the systems when needed and otherwise only reactivates them.
        Setup();
        for (int i = 0; i < _particleSystems.Length; i++) {
            _particleSystems[i].SetStartColors(colors);
        }
    }
    #endregion
}
