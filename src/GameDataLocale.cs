/*
 * Supplies the plant name table as a TextAsset built from one tab-separated string. A header row
 * names the key, english and latin columns, then one row follows per plant, each ending in a
 * newline. Resources() registers Localization under Telvelix.Locale.TABLE_PATH.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class GameData
{
	/// <summary>
	/// The string table that Telvelix.Locale reads: a plant's name in the game's language and its
	/// latin name, keyed by the blueprint's plantName.
	/// </summary>
	private static readonly string LOCALIZATION =
		"key\tenglish\tlatin\n" +
		"FernJapanese\tJapanese Painted Fern\tAthyrium niponicum\n" +
		"FernMaidenHair\tMaidenhair Fern\tAdiantum capillus-veneris\n" +
		"FernSkeletonFork\tSkeleton Fork Fern\tPsilotum nudum\n" +
		"FernHorsetail\tHorsetail\tEquisetum arvense\n" +
		"FernAutumn\tAutumn Fern\tDryopteris erythrosora\n" +
		"FernOstrich\tOstrich Fern\tMatteuccia struthiopteris\n" +
		"FernAmaumau\tAmaumau Fern\tSadleria cyatheoides\n" +
		"AlgaeWaterMelonSnow\tWatermelon Snow\tChlamydomonas nivalis\n" +
		"AlgaeSeaLettuce\tSea Lettuce\tUlva lactuca\n" +
		"AlgaeMarimo\tMarimo\tAegagropila linnaei\n" +
		"MossAndreaea\tGranite Moss\tAndreaea rupestris\n" +
		"MossPeat\tPeat Moss\tSphagnum palustre\n" +
		"MossGlittering\tGlittering Wood Moss\tHylocomium splendens\n" +
		"MossHypnum\tPlait Moss\tHypnum cupressiforme\n" +
		"MossRedBog\tRed Bog Moss\tSphagnum capillifolium\n" +
		"TreePine\tScots Pine\tPinus sylvestris\n" +
		"TreeLarch\tLarch\tLarix decidua\n" +
		"TreeBaobab\tBaobab\tAdansonia digitata\n" +
		"TreeWillow\tWeeping Willow\tSalix babylonica\n" +
		"TreeCoconut\tCoconut Palm\tCocos nucifera\n" +
		"TreeBamboo\tBamboo\tBambusa vulgaris\n" +
		"TreeOak\tOak\tQuercus robur\n" +
		"TreeYucca\tJoshua Tree\tYucca brevifolia\n" +
		"TreeBirch\tSilver Birch\tBetula pendula\n" +
		"FlowerCactus\tSaguaro\tCarnegiea gigantea\n" +
		"FlowerThistle\tThistle\tCirsium vulgare\n" +
		"FlowerDandelion\tDandelion\tTaraxacum officinale\n" +
		"FlowerLily\tMadonna Lily\tLilium candidum\n" +
		"FlowerLupine\tLupine\tLupinus polyphyllus\n" +
		"FlowerSun\tSunflower\tHelianthus annuus\n" +
		"FlowerDaisy\tDaisy\tBellis perennis\n" +
		"FlowerPassion\tPassion Flower\tPassiflora caerulea\n" +
		"FlowerRafflesia\tCorpse Flower\tRafflesia arnoldii\n" +
		"FlowerDrosera\tSundew\tDrosera rotundifolia\n" +
		"FlowerOrchid\tMoth Orchid\tPhalaenopsis amabilis\n" +
		"SeedlingFern\tFern Seedling\tPolypodiopsida\n" +
		"SeedlingTree\tTree Seedling\tArbor\n" +
		"SeedlingFlower\tFlower Seedling\tAngiospermae\n";

	/// <summary>
	/// Matches Func&lt;Object&gt;, so Resources() can store it as a method group. The table's keys
	/// equal PlantTypeID names, because Plants() sets each blueprint's plantName to
	/// type.ToString(), so a new plant type needs a row here to have a name.
	/// </summary>
	private static Object Localization()
	{
		// Each call wraps the whole string in a new TextAsset, so every caller gets its own asset
		// holding the same text.
		return new TextAsset(LOCALIZATION);
	}
}
