namespace Supervisor
{
    partial class Principal
    {
        private System.Windows.Forms.Label etiquetaIP;
        private System.Windows.Forms.TextBox textoIP;
        private System.Windows.Forms.Button botonConectar;
        private System.Windows.Forms.Button botonLeerSemantica;
        private System.Windows.Forms.Button botonGuardarSemantica;
        private System.Windows.Forms.Button botonAbrirSemantica;
        private System.Windows.Forms.Button botonLeerValores;
        private System.Windows.Forms.Button botonInstalarFirmware;
        private System.Windows.Forms.Button botonInstalacionCompleta;
        private System.Windows.Forms.Button botonLeerFlash;
        private System.Windows.Forms.Button botonEscribirProtegidos;
        internal System.Windows.Forms.DataGridView tablaValores;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnaNombre;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnaValor;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnaEscritura;
        internal System.Windows.Forms.DataGridView tablaProtegidos;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnaCampo;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnaDato;
        private System.Windows.Forms.ProgressBar barraProgreso;
        internal System.Windows.Forms.Label estado;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.etiquetaIP = new System.Windows.Forms.Label();
            this.textoIP = new System.Windows.Forms.TextBox();
            this.botonConectar = new System.Windows.Forms.Button();
            this.botonLeerSemantica = new System.Windows.Forms.Button();
            this.botonGuardarSemantica = new System.Windows.Forms.Button();
            this.botonAbrirSemantica = new System.Windows.Forms.Button();
            this.botonLeerValores = new System.Windows.Forms.Button();
            this.botonInstalarFirmware = new System.Windows.Forms.Button();
            this.botonInstalacionCompleta = new System.Windows.Forms.Button();
            this.botonLeerFlash = new System.Windows.Forms.Button();
            this.botonEscribirProtegidos = new System.Windows.Forms.Button();
            this.tablaValores = new System.Windows.Forms.DataGridView();
            this.columnaNombre = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnaValor = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnaEscritura = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.tablaProtegidos = new System.Windows.Forms.DataGridView();
            this.columnaCampo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnaDato = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.barraProgreso = new System.Windows.Forms.ProgressBar();
            this.estado = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.tablaValores)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tablaProtegidos)).BeginInit();
            this.SuspendLayout();
            // 
            // etiquetaIP
            // 
            this.etiquetaIP.Location = new System.Drawing.Point(12, 15);
            this.etiquetaIP.Name = "etiquetaIP";
            this.etiquetaIP.Size = new System.Drawing.Size(25, 20);
            this.etiquetaIP.Text = "IP";
            // 
            // textoIP
            // 
            this.textoIP.Location = new System.Drawing.Point(40, 12);
            this.textoIP.Name = "textoIP";
            this.textoIP.Size = new System.Drawing.Size(150, 20);
            this.textoIP.TabIndex = 0;
            // 
            // botonConectar
            // 
            this.botonConectar.Location = new System.Drawing.Point(200, 9);
            this.botonConectar.Name = "botonConectar";
            this.botonConectar.Size = new System.Drawing.Size(100, 27);
            this.botonConectar.TabIndex = 1;
            this.botonConectar.Text = "Conectar";
            this.botonConectar.UseVisualStyleBackColor = true;
            this.botonConectar.Click += new System.EventHandler(this.botonConectar_Click);
            // 
            // botonLeerSemantica
            // 
            this.botonLeerSemantica.Location = new System.Drawing.Point(12, 45);
            this.botonLeerSemantica.Name = "botonLeerSemantica";
            this.botonLeerSemantica.Size = new System.Drawing.Size(125, 27);
            this.botonLeerSemantica.TabIndex = 2;
            this.botonLeerSemantica.Text = "Leer semántica";
            this.botonLeerSemantica.UseVisualStyleBackColor = true;
            this.botonLeerSemantica.Click += new System.EventHandler(this.botonLeerSemantica_Click);
            // 
            // botonGuardarSemantica
            // 
            this.botonGuardarSemantica.Location = new System.Drawing.Point(142, 45);
            this.botonGuardarSemantica.Name = "botonGuardarSemantica";
            this.botonGuardarSemantica.Size = new System.Drawing.Size(125, 27);
            this.botonGuardarSemantica.TabIndex = 3;
            this.botonGuardarSemantica.Text = "Guardar semántica";
            this.botonGuardarSemantica.UseVisualStyleBackColor = true;
            this.botonGuardarSemantica.Click += new System.EventHandler(this.botonGuardarSemantica_Click);
            // 
            // botonAbrirSemantica
            // 
            this.botonAbrirSemantica.Location = new System.Drawing.Point(272, 45);
            this.botonAbrirSemantica.Name = "botonAbrirSemantica";
            this.botonAbrirSemantica.Size = new System.Drawing.Size(125, 27);
            this.botonAbrirSemantica.TabIndex = 4;
            this.botonAbrirSemantica.Text = "Abrir semántica";
            this.botonAbrirSemantica.UseVisualStyleBackColor = true;
            this.botonAbrirSemantica.Click += new System.EventHandler(this.botonAbrirSemantica_Click);
            // 
            // botonLeerValores
            // 
            this.botonLeerValores.Location = new System.Drawing.Point(402, 45);
            this.botonLeerValores.Name = "botonLeerValores";
            this.botonLeerValores.Size = new System.Drawing.Size(125, 27);
            this.botonLeerValores.TabIndex = 5;
            this.botonLeerValores.Text = "Leer valores";
            this.botonLeerValores.UseVisualStyleBackColor = true;
            this.botonLeerValores.Click += new System.EventHandler(this.botonLeerValores_Click);
            // 
            // botonInstalarFirmware
            // 
            this.botonInstalarFirmware.Location = new System.Drawing.Point(12, 77);
            this.botonInstalarFirmware.Name = "botonInstalarFirmware";
            this.botonInstalarFirmware.Size = new System.Drawing.Size(125, 27);
            this.botonInstalarFirmware.TabIndex = 6;
            this.botonInstalarFirmware.Text = "Instalar firmware";
            this.botonInstalarFirmware.UseVisualStyleBackColor = true;
            this.botonInstalarFirmware.Click += new System.EventHandler(this.botonInstalarFirmware_Click);
            // 
            // botonInstalacionCompleta
            // 
            this.botonInstalacionCompleta.Location = new System.Drawing.Point(142, 77);
            this.botonInstalacionCompleta.Name = "botonInstalacionCompleta";
            this.botonInstalacionCompleta.Size = new System.Drawing.Size(125, 27);
            this.botonInstalacionCompleta.TabIndex = 7;
            this.botonInstalacionCompleta.Text = "Instalación completa";
            this.botonInstalacionCompleta.UseVisualStyleBackColor = true;
            this.botonInstalacionCompleta.Click += new System.EventHandler(this.botonInstalacionCompleta_Click);
            // 
            // botonLeerFlash
            // 
            this.botonLeerFlash.Location = new System.Drawing.Point(272, 77);
            this.botonLeerFlash.Name = "botonLeerFlash";
            this.botonLeerFlash.Size = new System.Drawing.Size(125, 27);
            this.botonLeerFlash.TabIndex = 8;
            this.botonLeerFlash.Text = "Leer flash";
            this.botonLeerFlash.UseVisualStyleBackColor = true;
            this.botonLeerFlash.Click += new System.EventHandler(this.botonLeerFlash_Click);
            // 
            // botonEscribirProtegidos
            // 
            this.botonEscribirProtegidos.Location = new System.Drawing.Point(402, 77);
            this.botonEscribirProtegidos.Name = "botonEscribirProtegidos";
            this.botonEscribirProtegidos.Size = new System.Drawing.Size(125, 27);
            this.botonEscribirProtegidos.TabIndex = 9;
            this.botonEscribirProtegidos.Text = "Escribir protegidos";
            this.botonEscribirProtegidos.UseVisualStyleBackColor = true;
            this.botonEscribirProtegidos.Click += new System.EventHandler(this.botonEscribirProtegidos_Click);
            // 
            // tablaValores
            // 
            this.tablaValores.AllowUserToAddRows = false;
            this.tablaValores.AllowUserToDeleteRows = false;
            this.tablaValores.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tablaValores.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnaNombre,
            this.columnaValor,
            this.columnaEscritura});
            this.tablaValores.Location = new System.Drawing.Point(12, 115);
            this.tablaValores.Name = "tablaValores";
            this.tablaValores.Size = new System.Drawing.Size(500, 360);
            this.tablaValores.RowHeadersVisible = false;
            this.tablaValores.TabIndex = 11;
            this.tablaValores.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.tablaValores_CellEndEdit);
            // 
            // columnaNombre
            // 
            this.columnaNombre.HeaderText = "Nombre";
            this.columnaNombre.Name = "columnaNombre";
            this.columnaNombre.ReadOnly = true;
            this.columnaNombre.Width = 230;
            // 
            // columnaValor
            // 
            this.columnaValor.HeaderText = "Valor";
            this.columnaValor.Name = "columnaValor";
            this.columnaValor.Width = 180;
            // 
            // columnaEscritura
            // 
            this.columnaEscritura.HeaderText = "Escritura";
            this.columnaEscritura.Name = "columnaEscritura";
            this.columnaEscritura.ReadOnly = true;
            this.columnaEscritura.Width = 70;
            // 
            // tablaProtegidos
            // 
            this.tablaProtegidos.AllowUserToAddRows = false;
            this.tablaProtegidos.AllowUserToDeleteRows = false;
            this.tablaProtegidos.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tablaProtegidos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnaCampo,
            this.columnaDato});
            this.tablaProtegidos.Location = new System.Drawing.Point(524, 115);
            this.tablaProtegidos.Name = "tablaProtegidos";
            this.tablaProtegidos.Size = new System.Drawing.Size(300, 360);
            this.tablaProtegidos.RowHeadersVisible = false;
            this.tablaProtegidos.TabIndex = 13;
            // 
            // columnaCampo
            // 
            this.columnaCampo.HeaderText = "Campo";
            this.columnaCampo.Name = "columnaCampo";
            this.columnaCampo.ReadOnly = true;
            this.columnaCampo.Width = 150;
            // 
            // columnaDato
            // 
            this.columnaDato.HeaderText = "Valor";
            this.columnaDato.Name = "columnaDato";
            this.columnaDato.Width = 130;
            // 
            // barraProgreso
            // 
            this.barraProgreso.Location = new System.Drawing.Point(12, 485);
            this.barraProgreso.Name = "barraProgreso";
            this.barraProgreso.Size = new System.Drawing.Size(812, 20);
            this.barraProgreso.TabIndex = 14;
            // 
            // estado
            // 
            this.estado.Location = new System.Drawing.Point(12, 512);
            this.estado.Name = "estado";
            this.estado.Size = new System.Drawing.Size(812, 20);
            // 
            // Principal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(836, 540);
            this.Controls.Add(this.estado);
            this.Controls.Add(this.barraProgreso);
            this.Controls.Add(this.tablaProtegidos);
            this.Controls.Add(this.tablaValores);
            this.Controls.Add(this.botonEscribirProtegidos);
            this.Controls.Add(this.botonLeerFlash);
            this.Controls.Add(this.botonInstalacionCompleta);
            this.Controls.Add(this.botonInstalarFirmware);
            this.Controls.Add(this.botonLeerValores);
            this.Controls.Add(this.botonAbrirSemantica);
            this.Controls.Add(this.botonGuardarSemantica);
            this.Controls.Add(this.botonLeerSemantica);
            this.Controls.Add(this.botonConectar);
            this.Controls.Add(this.textoIP);
            this.Controls.Add(this.etiquetaIP);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "Principal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Supervisor";
            ((System.ComponentModel.ISupportInitialize)(this.tablaValores)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tablaProtegidos)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
