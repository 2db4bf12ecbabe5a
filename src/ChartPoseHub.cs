/*
 * Holds one PoseBlueprint per plant type, set in the inspector, and maps a PlantTypeID to its
 * blueprint. The two search methods walk every plant type from a random start and look up each
 * blueprint through that mapping. They match the accessory and the personality by lowercase
 * substring tests on pose part names. Each returns the first blueprint that matches both,
 * otherwise the last one seen that matched only the accessory, otherwise null. The random start
 * spreads repeated calls across plants when several of them match.
 */
using UnityEngine;

public class ChartPoseHub : MonoBehaviour
{
    public PoseBlueprint algae_marimo;
    public PoseBlueprint algae_sealettuce;
    public PoseBlueprint algae_watermelonsnow;
    public PoseBlueprint fern_amaumau;
    public PoseBlueprint fern_autumn;
    public PoseBlueprint fern_horsetail;
    public PoseBlueprint fern_japanese;
    public PoseBlueprint fern_maidenhair;
    public PoseBlueprint fern_ostrich;
    public PoseBlueprint fern_skeletonfork;
    public PoseBlueprint flower_cactus;
    public PoseBlueprint flower_daisy;
    public PoseBlueprint flower_dandelion;
    public PoseBlueprint flower_drosera;
    public PoseBlueprint flower_lily;
    public PoseBlueprint flower_lupine;
    public PoseBlueprint flower_orchid;
    public PoseBlueprint flower_passion;
    public PoseBlueprint flower_rafflesia;
    public PoseBlueprint flower_sun;
    public PoseBlueprint flower_thistle;
    public PoseBlueprint moss_andreaea;
    public PoseBlueprint moss_glittering;
    public PoseBlueprint moss_hypnum;
    public PoseBlueprint moss_peat;
    public PoseBlueprint moss_redbog;
    public PoseBlueprint tree_bamboo;
    public PoseBlueprint tree_baobab;
    public PoseBlueprint tree_birch;
    public PoseBlueprint tree_coconut;
    public PoseBlueprint tree_larch;
    public PoseBlueprint tree_oak;
    public PoseBlueprint tree_pine;
    public PoseBlueprint tree_willow;
    public PoseBlueprint tree_yucca;

    /// <summary>
    /// Maps each plant type to its inspector field. None, and any value without a case, gives null,
    /// which both searches skip.
    /// </summary>
    public PoseBlueprint GetPoseFromId( PlantTypeID id )
    {
        switch ( id )
        {
            case PlantTypeID.FernJapanese:
                return fern_japanese;
            case PlantTypeID.FernMaidenHair:
                return fern_maidenhair;
            case PlantTypeID.FernSkeletonFork:
                return fern_skeletonfork;
            case PlantTypeID.FernHorsetail:
                return fern_horsetail;
            case PlantTypeID.FernAutumn:
                return fern_autumn;
            case PlantTypeID.FernOstrich:
                return fern_ostrich;
            case PlantTypeID.FernAmaumau:
                return fern_amaumau;
            case PlantTypeID.AlgaeWaterMelonSnow:
                return algae_watermelonsnow;
            case PlantTypeID.AlgaeSeaLettuce:
                return algae_sealettuce;
            case PlantTypeID.AlgaeMarimo:
                return algae_marimo;
            case PlantTypeID.MossAndreaea:
                return moss_andreaea;
            case PlantTypeID.MossPeat:
                return moss_peat;
            case PlantTypeID.MossGlittering:
                return moss_glittering;
            case PlantTypeID.MossHypnum:
                return moss_hypnum;
            case PlantTypeID.MossRedBog:
                return moss_redbog;
            case PlantTypeID.TreePine:
                return tree_pine;
            case PlantTypeID.TreeLarch:
                return tree_larch;
            case PlantTypeID.TreeBaobab:
                return tree_baobab;
            case PlantTypeID.TreeWillow:
                return tree_willow;
            case PlantTypeID.TreeCoconut:
                return tree_coconut;
            case PlantTypeID.TreeBamboo:
                return tree_bamboo;
            case PlantTypeID.TreeOak:
                return tree_oak;
            case PlantTypeID.TreeYucca:
                return tree_yucca;
            case PlantTypeID.TreeBirch:
                return tree_birch;
            case PlantTypeID.FlowerCactus:
                return flower_cactus;
            case PlantTypeID.FlowerThistle:
                return flower_thistle;
            case PlantTypeID.FlowerDandelion:
                return flower_dandelion;
            case PlantTypeID.FlowerLily:
                return flower_lily;
            case PlantTypeID.FlowerLupine:
                return flower_lupine;
            case PlantTypeID.FlowerSun:
                return flower_sun;
            case PlantTypeID.FlowerDaisy:
                return flower_daisy;
            case PlantTypeID.FlowerPassion:
                return flower_passion;
            case PlantTypeID.FlowerRafflesia:
                return flower_rafflesia;
            case PlantTypeID.FlowerDrosera:
                return flower_drosera;
            case PlantTypeID.FlowerOrchid:
                return flower_orchid;
            case PlantTypeID.None:
            default:
                return null;

        }
    }

    public PoseBlueprint FindPoseForEyeID( AccessoryID accessory, PersonalityType personality, PlantTypeID plantBaseType = PlantTypeID.None, PlantTypeID crossBreedType = PlantTypeID.None )
    {
        // Enum.GetValues yields every PlantTypeID value, None included. None maps to null, so it
        // is passed over.
        var plantTypes = System.Enum.GetValues( typeof( PlantTypeID ) ) as PlantTypeID[];
        // The accessory name is lowercased, and so are the part names below, so the match ignores
        // case.
        var searchString = accessory.ToString().ToLower();
        string searchPersonality;
        // Personalities fold into three eye moods: Neutral, Energetic and Happy search for
        // "happy", Normal and Mischievous for "angry", and every other value for "sleepy".
        if ( personality == PersonalityType.Neutral || personality == PersonalityType.Energetic || personality == PersonalityType.Happy )
        {
            searchPersonality = "happy";
        }
        else if ( personality == PersonalityType.Normal || personality == PersonalityType.Mischievous )
        {
            searchPersonality = "angry";
        }
        else
        {
            searchPersonality = "sleepy";
        }

        PoseBlueprint backupBlueprint = null;
        int typeCount = plantTypes.Length;
        // The integer Random.Range excludes its upper bound, so start is always a valid index.
        // With 5 values and start 3, the loop visits indexes 3, 4, 0, 1, 2.
        int start = UnityEngine.Random.Range( 0, plantTypes.Length );
        for ( int i = 0; i < plantTypes.Length; i++ )
        {
            var plantType = plantTypes[( i + start ) % typeCount];
            PoseBlueprint blueprint = GetPoseFromId( plantType );
            if ( blueprint != null )
            {
                var pose = blueprint.pose;
                if ( pose != null )
                {
                    for ( int j = 0; j < pose.eyePoses.Length; j++ )
                    {
                        var eyePiece = pose.eyePoses[j].ToString().ToLower();
                        // The scan of a blueprint's eye poses stops at the first pose lacking the
                        // accessory name. Poses before it can still set the fallback or return a
                        // match, but poses after it are never checked.
                        if ( !eyePiece.Contains( searchString ) )
                        {
                            break;
                        }
                        // Any eye pose carrying the accessory makes this blueprint the fallback,
                        // replacing an earlier one. The fallback is therefore the last such
                        // blueprint in visiting order.
                        backupBlueprint = blueprint;
                        if ( eyePiece.Contains( searchPersonality ) )
                        {
                            return blueprint;
                        }
                    }
                }
            }
        }
        // Null when no visited eye pose carries the accessory name.
        return backupBlueprint;
    }

    /// <summary>
    /// Uses the same random-start walk as the eye search, but tests the name of the single mouth
    /// pose object and uses its own personality mapping.
    /// </summary>
    public PoseBlueprint FindPoseForMouthID( AccessoryID accessory, PersonalityType personality )
    {
        var plantTypes = System.Enum.GetValues( typeof( PlantTypeID ) ) as PlantTypeID[];
        var searchString = accessory.ToString().ToLower();
        string searchPersonality;
        // Mouth moods: Energetic gives "roar", Happy "happy", Normal and Mischievous "angry",
        // Neutral a random pick, and any other value "surprised".
        if ( personality == PersonalityType.Energetic )
        {
            searchPersonality = "roar";
        }
        else if ( personality == PersonalityType.Happy )
        {
            searchPersonality = "happy";
        }
        else if ( personality == PersonalityType.Normal || personality == PersonalityType.Mischievous )
        {
            searchPersonality = "angry";
        }
        else if ( personality == PersonalityType.Neutral )
        {
            // The float Random.Range spans 0 to 1. About 60 percent of Neutral calls look for
            // "surprised" and the rest for "neutral".
            searchPersonality = UnityEngine.Random.Range( 0f, 1f ) < 0.6f ? "surprised" : "neutral";
        }
        else
        {
            searchPersonality = "surprised";
        }

        PoseBlueprint backupBlueprint = null;
        int typeCount = plantTypes.Length;
        int start = UnityEngine.Random.Range( 0, plantTypes.Length );
        for ( int i = 0; i < plantTypes.Length; i++ )
        {
            var plantType = plantTypes[( i + start ) % typeCount];
            PoseBlueprint blueprint = GetPoseFromId( plantType );
            if ( blueprint != null )
            {
                var pose = blueprint.pose;
                // Blueprints without a pose or without a mouth pose are skipped instead of
                // dereferenced.
                if ( pose != null && pose.mouthPose != null )
                {
                    var mouthPieceName = pose.mouthPose.name.ToLower();
                    // Only a mouth name containing the accessory qualifies. The mood is then a
                    // second substring test on the same name, so a name holding both the
                    // accessory's lowercase name and "angry" is returned at once for an angry
                    // search.
                    if ( mouthPieceName.Contains( searchString ) )
                    {
                        backupBlueprint = blueprint;
                        if ( mouthPieceName.Contains( searchPersonality ) )
                        {
                            return blueprint;
                        }
                    }
                }
            }
        }
        // Null when no visited mouth pose name contains the accessory.
        return backupBlueprint;
    }

}
