using System;
using System.Xml;
using System.Data;
using CopyProtectorLib;

namespace Daltalix.Plugins
{
	// Public interface
	// This interface declares all methods that every plugin should implement
	public interface IMeasurement
	{
		// Return name that will appear in the tested object information dialog window
		String getName ();
		// Set name for this instance. Should support the next behaviour:
		// 1) On call, if name isn't present in the list of plugins loaded, then name set and plugin immediately registered
		// 2) On call, if name is present in this list, then invoke name choosing dialog, where user is able to select existing plugin instance
		// therefore, call to setName may trigger registration procedure
		// Also it's should restore all the configuration from config file and config Dataset (but not Data Dataset!)
		void setName (String name);
		// Return plugin version
		String getVersion ();
		// Get plugin description
		String getDescription ();
		// Returns measurement info as an XmlElement with protocol of action
		XmlElement getMeasurementInfo ();
		// Execute a request. Action XmlElement as a parameter, may be null
		// This method should implement specific plugin's functionality depending on passed Action element
		XmlElement requestAction (XmlElement action, bool probe);
		// Return data as a dataset
		DataSet getData ();
		// Update plugin UI
		void updateUI ();
		// Register plugin within BaseApplication
		// Call to this method occurs when setName method is called
		// This method need to call parent.registerPlugin? and provide a name of plugin instance (it will be later used as a key to register an plugin)
		void register ( IBaseApplication parent );
		// UnRegister plugin from BaseApplication
		// Call to this method occurs when closing application
		// This method need to call parent.unregisterPlugin? and provide a name of plugin instance
		void unregister ();
		// Save plugin's data to the file (in XML format)
		Byte SaveToXml ( String file );
		// Load plugin's data from file (in XML format)
		void LoadFromXml ( String file );
		// Set name of the additional plugin's data file
		void SetAdditionalDataFiles ( String[] files );
		// Returns names of plugin's data file
		String[] GetAdditionalDataFiles ();
		// Import data from DataSet stored in XML or Excel files
		void ImportFromFile ( String file );
        // Методы добавил для вывода последних сохраненных файлов
        // сохраняем путь o последнем сейве
        void setRecentSaveFile(String file);
        // если взять последний сейв, будет возвращать файл который последний сохранили или открыли
        string getRecentSaveFile();
        // тут через диалоговое окно пользователь придумывает имя, по которому будет обращаться позже к этому подключенному плагину
        void setCustomName(String name);
        // тут просто будет возвпращать назначенное имя
        String getCustomName();
        // Проверка лицензии
        bool IsLicenceValid();
        // Получить лицензию
        Licence getLicence();
        // метод для смены параметров поправки
        void Configure(bool force);
	};
}
