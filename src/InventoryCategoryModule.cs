/*
 * Fills a category entry in a view through named child elements: a localisation key on a label, a
 * sprite chosen by the icon texture's name, and a quantity label. Each setter does nothing when
 * its element is missing.
 */
using UnityEngine;

// use with views 
public class InventoryCategoryModule : ModuleContext 
{

    public InventoryCategoryModule()
    {

    }

	public void SetCategoryName( string nameID )
	{
		LocaliseLabel text = GetLocaliseLabel( "label_category" );
		
		if(text != null)
		{
			text.locID = nameID;
		}
	}
	
	public void SetCategoryIcon( Texture icon )
	{
		UISprite sprite = GetSprite( "img_category" );
		if( sprite != null )
		{
			sprite.spriteName = icon.name;
		}
	}
	
	public void SetCategoryQuantity(int quantity)
	{
		UILabel label = GetLabel ("label_quantity");
		if(label != null)
		{
			label.text = quantity.ToString();
		}
	}

}
