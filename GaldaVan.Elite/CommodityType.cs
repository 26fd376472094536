/*
 * Lists the commodity types; each member's integer value doubles as an array index in Station and
 * in Commodity.CommodityNames.
 */
namespace GaldaVan.Elite
{
	public enum CommodityType
	{
		/// <summary>
		/// Unknown is 0, and Station.UpdateCommodity files any Unknown commodity under Rares by its
		/// original name. Station sizes its arrays from the largest value plus one, so appending a
		/// member grows them, while reordering members changes the value each name maps to.
		/// </summary>
		Unknown, Advanced_Catalysers, Agri_Medicines, Algae, Aluminium, Animal_Meat, Animal_Monitors, Aquaponic_Systems, Atmospheric_Processors, Auto_Fabricators, Basic_Medicines, Battle_Weapons, Bauxite, Beer, Bertrandite, Beryllium, Bioreducing_Lichen, Biowaste, Chemical_Waste, Clothing, Cobalt, Coffee, Coltan, Combat_Stabilisers, Computer_Components, Consumer_Technology, Copper, Crop_Harvesters, Domestic_Appliances, Explosives, Fish, Food_Cartridges, Fruit_And_Vegetables, Gallite, Gallium, Gold, Grain, H_E__Suits, Hydrogen_Fuel, Imperial_Slaves, Indite, Indium, Land_Enrichment_Systems, Leather, Lepidolite, Liquor, Lithium, Marine_Equipment, Microbial_Furnaces, Mineral_Extractors, Mineral_Oil, Narcotics, Natural_Fabrics, Non_Lethal_Weapons, Palladium, Performance_Enhancers, Personal_Weapons, Pesticides, Platinum, Polymers, Power_Generators, Progenitor_Cells, Reactive_Armour, Resonating_Separators, Robotics, Rutile, Scrap, Semiconductors, Silver, Slaves, Superconductors, Synthetic_Fabrics, Synthetic_Meat, Tantalum, Tea, Titanium, Tobacco, Toxic_Waste, Uraninite, Uranium, Water_Purifiers, Wine
	}
}
