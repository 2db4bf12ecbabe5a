/*
 * Holds one plant's saved state (identity, unlock and cross-breed flags, accessories, movement
 * tuning and breeding attributes) and writes or reads it as a fixed binary sequence. Read consumes
 * fields in exactly the order Write produces them, so both must change together. Movement values,
 * blob and branch accessory lists, eye, mouth and personality are stored only when isCrossBred is
 * true, and Read tests the flag it has just read to decide whether to read them. The accessor pair
 * maps an attachment point type onto the matching list or single ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlantSaveData : ISaveable
{
    #region Defaults
    public static int MAX_GROW_HEIGHT = 20;
    #endregion

    #region Generic
    public int id;
    public PlantTypeID baseType;
    public bool isUnlocked;
    public bool isCrossBred;
    #endregion

    #region Accessories
    public int colorSetIndex;
    public AccessoryID mouthID;
    public AccessoryID eyeID;

    public class AccessoryInfo
    {
        public AccessoryID accessoryId;
        public int count;
    }

    /// <summary>
    /// Saved for every plant, crossbred or not, as a count followed by id and count pairs.
    /// </summary>
    public List<PlantSaveData.AccessoryInfo> accessoriesInfo = new List<PlantSaveData.AccessoryInfo>();
    #endregion

    #region Movement
    public float acceleration;
    public Vector3 maxVelocity;
    public float stiffness;
    public float weight;
    #endregion

    #region Breeding
    public BreedAttributesContainer breedAttributes = new BreedAttributesContainer();
    #endregion

    #region Attachmentpoints
    public int totalAttachmentPointsCount;
    #endregion

    #region AttachmentpointGetterSetter
    public List<AccessoryID> blobAccessories = new List<AccessoryID>();

    /// <summary>
    /// Blob and Branch return the live lists, so caller edits change this object; Eye and Mouth
    /// return a fresh one-element list, so edits to it are not stored. Unhandled types yield null.
    /// </summary>
    public List<AccessoryID> GetAccessoriesOfType(AttachmentPointType type)
    {
        switch (type)
        {
            case AttachmentPointType.Blob:
                return blobAccessories;
            case AttachmentPointType.Branch:
                return branchAccessories;
            case AttachmentPointType.Eye:
                List<AccessoryID> eyeIds = new List<AccessoryID>();
                eyeIds.Add(eyeID);
                return eyeIds;
            case AttachmentPointType.Mouth:
                List<AccessoryID> mouthIds = new List<AccessoryID>();
                mouthIds.Add(mouthID);
                return mouthIds;
        }

        return null;
    }

    /// <summary>
    /// Blob and Branch keep the passed list by reference; Eye and Mouth take only the first
    /// element, so their list must be non-empty. Other types are ignored.
    /// </summary>
    public void SetAccessoriesOfType(List<AccessoryID> accessories, AttachmentPointType type)
    {


        switch (type)
        {
            case AttachmentPointType.Blob:
                blobAccessories = accessories;
                break;
            case AttachmentPointType.Branch:
                branchAccessories = accessories;
                break;
            case AttachmentPointType.Eye:
                eyeID = accessories[0];
                break;
            case AttachmentPointType.Mouth:
                mouthID = accessories[0];
                break;
        }
    }

    #endregion

    public List<AccessoryID> branchAccessories = new List<AccessoryID>();

    #region Generic
    /// <summary>
    /// Stays None after Read for plants that are not crossbred, since it is saved only for them.
    /// </summary>
    public PersonalityType personality = PersonalityType.None;
    #endregion

    #region IO
    public void Write(System.IO.BinaryWriter writer)
    {
        writer.Write(id);

        // Enums go out as ints and bools as single bytes and must be cast back in the same order;
        // the breed attributes are read back with ReadSingle, so they must stay floats.
        writer.Write((int)baseType);
        writer.Write(colorSetIndex);

        writer.Write(isCrossBred);
        writer.Write(isUnlocked);

        writer.Write(breedAttributes.size);
        writer.Write(breedAttributes.bodySize);
        writer.Write(breedAttributes.branchiness);
        writer.Write(breedAttributes.crookedness);
        writer.Write(breedAttributes.headSize);
        writer.Write(breedAttributes.mouthSize);
        writer.Write(breedAttributes.eyeSize);
        writer.Write(breedAttributes.blobbiness);
        writer.Write(breedAttributes.animationSpeed);
        writer.Write(breedAttributes.walkingSpeed);

        writer.Write((int)breedAttributes.plantIdCurves);
        writer.Write(breedAttributes.curveCombineValue);
        writer.Write((int)breedAttributes.plantIdVoiceHub);
        writer.Write(breedAttributes.combinedPitchValue);

        writer.Write(accessoriesInfo.Count);

        for (int i = 0; i < accessoriesInfo.Count; i++)
        {
            var info = accessoriesInfo[i];
            writer.Write((int)info.accessoryId);
            writer.Write(info.count);
        }

        writer.Write(totalAttachmentPointsCount);

        // The flag was written earlier so Read knows whether this block follows before reaching
        // it.
        if (isCrossBred)
        {
            writer.Write(acceleration);
            writer.Write(maxVelocity.x);
            writer.Write(maxVelocity.y);
            writer.Write(maxVelocity.z);
            writer.Write(stiffness);
            writer.Write(weight);
            writer.Write(blobAccessories.Count);

            for (int i = 0; i < blobAccessories.Count; i++)
            {
                writer.Write((int)blobAccessories[i]);
            }

            writer.Write(branchAccessories.Count);

            for (int i = 0; i < branchAccessories.Count; i++)
            {
                writer.Write((int)branchAccessories[i]);
            }

            writer.Write((int)eyeID);
            writer.Write((int)mouthID);
            writer.Write((int)personality);
        }
    }

    public void Read(System.IO.BinaryReader reader, int version)
    {
        id = reader.ReadInt32();
        baseType = (PlantTypeID)reader.ReadInt32();
        colorSetIndex = reader.ReadInt32();

        isCrossBred = reader.ReadBoolean();
        isUnlocked = reader.ReadBoolean();

        breedAttributes.size = reader.ReadSingle();
        breedAttributes.bodySize = reader.ReadSingle();
        breedAttributes.branchiness = reader.ReadSingle();
        breedAttributes.crookedness = reader.ReadSingle();
        breedAttributes.headSize = reader.ReadSingle();
        breedAttributes.mouthSize = reader.ReadSingle();
        breedAttributes.eyeSize = reader.ReadSingle();
        breedAttributes.blobbiness = reader.ReadSingle();
        breedAttributes.animationSpeed = reader.ReadSingle();
        breedAttributes.walkingSpeed = reader.ReadSingle();

        breedAttributes.plantIdCurves = (PlantTypeID)reader.ReadInt32();
        breedAttributes.curveCombineValue = reader.ReadSingle();
        breedAttributes.plantIdVoiceHub = (PlantTypeID)reader.ReadInt32();
        breedAttributes.combinedPitchValue = reader.ReadSingle();

        // Entries are appended to the existing lists, so Read expects a fresh instance; reading
        // into a populated one keeps the old entries too.
        int accessoryInfoCount = reader.ReadInt32();

        for (int i = 0; i < accessoryInfoCount; i++)
        {
            AccessoryInfo info = new AccessoryInfo();
            info.accessoryId = (AccessoryID)reader.ReadInt32();
            info.count = reader.ReadInt32();

            accessoriesInfo.Add(info);
        }

        totalAttachmentPointsCount = reader.ReadInt32();

        if (isCrossBred)
        {
            acceleration = reader.ReadSingle();
            maxVelocity = new Vector3();
            maxVelocity.x = reader.ReadSingle();
            maxVelocity.y = reader.ReadSingle();
            maxVelocity.z = reader.ReadSingle();

            stiffness = reader.ReadSingle();
            weight = reader.ReadSingle();

            var blobCount = reader.ReadInt32();

            for (int i = 0; i < blobCount; i++)
            {
                blobAccessories.Add((AccessoryID)reader.ReadInt32());
            }

            var branchCount = reader.ReadInt32();

            for (int i = 0; i < branchCount; i++)
            {
                branchAccessories.Add((AccessoryID)reader.ReadInt32());
            }

            eyeID = (AccessoryID)reader.ReadInt32();
            mouthID = (AccessoryID)reader.ReadInt32();
            personality = (PersonalityType)reader.ReadInt32();
        }
    }
    #endregion
}
