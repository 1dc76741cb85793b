using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The background video, two content panels with two panels each and a menu button per
        /// panel.
        /// </summary>
        private static void BuildNavigation(GameObject services, GameObject canvas)
        {
            var video = AddObject<VideoPlayerUtil>("BackgroundVideo", canvas.transform);
            video.videoPlayer = AddObject<VideoPlayer>("Video", video.transform);

            var menu = new GameObject("PanelMenu", typeof(RectTransform));
            menu.transform.SetParent(canvas.transform, false);
            var playground = ContentPanel(canvas.transform, menu.transform, ContentPanelType.DEVPLAYGROUND, PanelTypes.DevPlaygroundDropdown, PanelTypes.DevPlaygroundButtons);
            Set(services.GetComponent<SceneHandlerHelper>(), "PanelAssociations", new List<SceneHandlerPanelAssociation>
            {
                ContentPanel(canvas.transform, menu.transform, ContentPanelType.SETTINGS, PanelTypes.SettingsGeneral, PanelTypes.SettingsInfo),
                playground
            });
        }

        private static SceneHandlerPanelAssociation ContentPanel(Transform canvas, Transform menu, ContentPanelType type, params PanelTypes[] panels)
        {
            var content = new GameObject("ContentPanel" + type, typeof(RectTransform));
            content.transform.SetParent(canvas, false);
            content.SetActive(false);
            var association = new SceneHandlerPanelAssociation { contentPanelType = type, contentPanel = content, associations = new List<SceneHandlerPanelAssociationType>() };
            foreach (PanelTypes panelType in panels)
            {
                var panel = new GameObject("Panel" + panelType, typeof(RectTransform));
                panel.transform.SetParent(content.transform, false);
                panel.SetActive(false);
                association.associations.Add(new SceneHandlerPanelAssociationType { panelType = panelType, panelObject = panel });

                var button = new GameObject("Button" + panelType, typeof(RectTransform), typeof(Image), typeof(Button));
                button.transform.SetParent(menu, false);
                Set(Add<PanelSelectButton>(button), "panelType", panelType);
                Add<PanelMenuButtonHandler>(button);
            }
            return association;
        }
    }
}
