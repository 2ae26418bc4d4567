/*
 * Maps each panel type to a factory function; GetPreloader calls it to build a new preloader on
 * each request and returns null for a type with no entry.
 */
using System;
using System.Collections.Generic;

namespace Menu
{
    public class SubMenuPreloaderFactory
    {
		private Dictionary<MenuController.UIPanelType, Func<ISubMenuPreloader> > factories_ = new Dictionary<MenuController.UIPanelType, Func<ISubMenuPreloader> >();
		
		public SubMenuPreloaderFactory()
		{
		}
		
		public ISubMenuPreloader GetPreloader(MenuController.UIPanelType type)
		{
			if (factories_.ContainsKey(type))
			{
				return factories_[type]();
			}

			return null;
		}
    }
}
